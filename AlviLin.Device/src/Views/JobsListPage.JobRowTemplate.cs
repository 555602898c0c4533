/*
 * Builds, in code, the visual tree for one row of a Telerik list view. The tree is a cell whose
 * grid has a narrow colored marker strip on the left and, on the right, a vertical stack of three
 * small label grids. All texts and the marker color are bindings resolved against whatever item
 * becomes the row's binding context, so one tree shape serves every row. The two background colors
 * are dynamic resources looked up by key, and they follow whichever resource dictionary is in
 * scope. Each call builds a new, independent tree and keeps no state.
 */
#pragma warning disable 1591

using Xamarin.Forms;
namespace AlviLin.Device.Views {
    
    
    public partial class JobsListPage : global::Xamarin.Forms.ContentPage {
        private sealed partial class JobRowTemplate
        {
            
            /// <summary>
            /// Returns object rather than the cell type, which matches the Func&lt;object&gt;
            /// loader shape a Xamarin.Forms DataTemplate accepts. The bound names (Description,
            /// Number, Workstream, Organisation, CurrentStatus, TargetDate, DurationDisplay,
            /// MarkerColor) must exist on the row item. A missing property does not throw; its
            /// target just keeps its default.
            /// </summary>
            internal object LoadDataTemplate() {
                global::Telerik.XamarinForms.DataControls.ListView.ListViewTemplateCell cell = new global::Telerik.XamarinForms.DataControls.ListView.ListViewTemplateCell();

                global::Xamarin.Forms.Grid rowGrid = new global::Xamarin.Forms.Grid();
                rowGrid.VerticalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand;
                rowGrid.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                // Padding 2 inside the row plus margin 1 outside it means the AltBackgroundColor
                // set below shows as a thin frame around the marker and the content. The frame
                // also shows in the gap between the two columns.
                rowGrid.Padding = new global::Xamarin.Forms.Thickness(2);
                rowGrid.SetDynamicResource(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, "AltBackgroundColor");
                rowGrid.Margin = new global::Xamarin.Forms.Thickness(1);
                rowGrid.MinimumHeightRequest = 80;
                global::Xamarin.Forms.RowDefinition row = new global::Xamarin.Forms.RowDefinition();
                // A single star row gives the marker and the content the full height, so the
                // marker strip stretches to match however tall the wrapped labels make the row.
                row.Height = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*");
                rowGrid.RowDefinitions.Add(row);
                global::Xamarin.Forms.ColumnDefinition markerColumn = new global::Xamarin.Forms.ColumnDefinition();
                // The marker column is fixed at 20 units and the content column takes the rest.
                // Worked example for a row given 360 units of width: the margin of 1 per side
                // leaves 358, and the padding of 2 per side leaves 354. Subtracting the marker's
                // 20 and the Grid's default column spacing of 6 leaves 328 for the content.
                markerColumn.Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("20");
                rowGrid.ColumnDefinitions.Add(markerColumn);
                global::Xamarin.Forms.ColumnDefinition contentColumn = new global::Xamarin.Forms.ColumnDefinition();
                contentColumn.Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*");
                rowGrid.ColumnDefinitions.Add(contentColumn);

                global::Xamarin.Forms.BoxView marker = new global::Xamarin.Forms.BoxView();
                global::Xamarin.Forms.Grid.SetColumn(marker, 0);
                // MarkerColor drives this strip's fill and, further down, the status text color.
                // Changing that one property on the item recolors both.
                marker.SetBinding(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, "MarkerColor");
                marker.VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                marker.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                rowGrid.Children.Add(marker);

                global::Xamarin.Forms.StackLayout content = new global::Xamarin.Forms.StackLayout();
                global::Xamarin.Forms.Grid.SetColumn(content, 1);
                content.Orientation = global::Xamarin.Forms.StackOrientation.Vertical;
                content.VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand;
                content.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                content.Padding = new global::Xamarin.Forms.Thickness(1);
                // The content stack sits over LightBackgroundColor, so it reads as a lighter panel
                // inside the row's alternate-colored frame.
                content.SetDynamicResource(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, "LightBackgroundColor");

                global::Xamarin.Forms.Grid headerGrid = new global::Xamarin.Forms.Grid();
                headerGrid.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                headerGrid.Margin = new global::Xamarin.Forms.Thickness(1);
                global::Xamarin.Forms.ColumnDefinition descriptionColumn = new global::Xamarin.Forms.ColumnDefinition();
                descriptionColumn.Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*");
                headerGrid.ColumnDefinitions.Add(descriptionColumn);
                global::Xamarin.Forms.ColumnDefinition numberColumn = new global::Xamarin.Forms.ColumnDefinition();
                // The Auto column sizes to the number text. The star column before it gets only
                // what remains, which is why the description is set to wrap rather than push the
                // number out.
                numberColumn.Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto");
                headerGrid.ColumnDefinitions.Add(numberColumn);

                global::Xamarin.Forms.Label descriptionLabel = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Description");
                descriptionLabel.LineBreakMode = global::Xamarin.Forms.LineBreakMode.WordWrap;
                // GetNamedSize returns a per-platform size for Small, so the description's point
                // size is not the same number on every platform.
                descriptionLabel.FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Small, typeof(global::Xamarin.Forms.Label));
                descriptionLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
                descriptionLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                headerGrid.Children.Add(descriptionLabel);

                global::Xamarin.Forms.Label numberLabel = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Grid.SetColumn(numberLabel, 1);
                numberLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Number");
                numberLabel.FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Micro, typeof(global::Xamarin.Forms.Label));
                numberLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.EndAndExpand;
                numberLabel.VerticalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand;
                numberLabel.Margin = new global::Xamarin.Forms.Thickness(2);
                headerGrid.Children.Add(numberLabel);
                content.Children.Add(headerGrid);

                global::Xamarin.Forms.Grid detailGrid = new global::Xamarin.Forms.Grid();
                detailGrid.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                detailGrid.Margin = new global::Xamarin.Forms.Thickness(1);
                global::Xamarin.Forms.ColumnDefinition workstreamColumn = new global::Xamarin.Forms.ColumnDefinition();
                workstreamColumn.Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("60*");
                detailGrid.ColumnDefinitions.Add(workstreamColumn);
                global::Xamarin.Forms.ColumnDefinition organisationColumn = new global::Xamarin.Forms.ColumnDefinition();
                organisationColumn.Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("40*");
                detailGrid.ColumnDefinitions.Add(organisationColumn);

                global::Xamarin.Forms.Label workstreamLabel = new global::Xamarin.Forms.Label();
                workstreamLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Workstream");
                global::Xamarin.Forms.Grid.SetColumn(workstreamLabel, 0);
                workstreamLabel.FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Micro, typeof(global::Xamarin.Forms.Label));
                workstreamLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                workstreamLabel.LineBreakMode = global::Xamarin.Forms.LineBreakMode.WordWrap;
                detailGrid.Children.Add(workstreamLabel);

                global::Xamarin.Forms.Label organisationLabel = new global::Xamarin.Forms.Label();
                organisationLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Organisation");
                global::Xamarin.Forms.Grid.SetColumn(organisationLabel, 1);
                organisationLabel.FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Micro, typeof(global::Xamarin.Forms.Label));
                organisationLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                organisationLabel.LineBreakMode = global::Xamarin.Forms.LineBreakMode.WordWrap;
                detailGrid.Children.Add(organisationLabel);
                content.Children.Add(detailGrid);

                global::Xamarin.Forms.Grid statusGrid = new global::Xamarin.Forms.Grid();
                statusGrid.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                statusGrid.Margin = new global::Xamarin.Forms.Thickness(1);
                global::Xamarin.Forms.ColumnDefinition statusColumn = new global::Xamarin.Forms.ColumnDefinition();
                // The status line splits 40/40/20. With the same 324 and two 6-unit gaps, 312
                // remains, giving 124.8 for status, 124.8 for the target date and 62.4 for the
                // duration.
                statusColumn.Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("40*");
                statusGrid.ColumnDefinitions.Add(statusColumn);
                global::Xamarin.Forms.ColumnDefinition targetDateColumn = new global::Xamarin.Forms.ColumnDefinition();
                targetDateColumn.Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("40*");
                statusGrid.ColumnDefinitions.Add(targetDateColumn);
                global::Xamarin.Forms.ColumnDefinition durationColumn = new global::Xamarin.Forms.ColumnDefinition();
                durationColumn.Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("20*");
                statusGrid.ColumnDefinitions.Add(durationColumn);

                global::Xamarin.Forms.Label statusLabel = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Grid.SetColumn(statusLabel, 0);
                // Status text comes from CurrentStatus, and its color is bound a few lines later
                // to the same MarkerColor as the strip.
                statusLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "CurrentStatus");
                statusLabel.LineBreakMode = global::Xamarin.Forms.LineBreakMode.WordWrap;
                statusLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                // A fixed size of 11 is used here and in the two labels after it, unlike the named
                // sizes above. The bottom line therefore keeps one numeric size on every platform.
                statusLabel.FontSize = 11;
                statusLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
                statusLabel.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, "MarkerColor");
                statusGrid.Children.Add(statusLabel);

                global::Xamarin.Forms.Label targetDateLabel = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Grid.SetColumn(targetDateLabel, 1);
                // The format shows an abbreviated day name, two-digit day, abbreviated month,
                // 12-hour hour, minutes and the AM/PM designator, with no year. It is applied when
                // the bound value is turned into text, so the item can expose TargetDate as a date
                // value rather than a preformatted string.
                targetDateLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("TargetDate", stringFormat: "{0:ddd, dd MMM hh:mm tt}"));
                targetDateLabel.FontSize = 11;
                targetDateLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
                // DarkGreen is a literal color, not a dynamic resource. Unlike the backgrounds, it
                // does not change when the resource dictionary changes.
                targetDateLabel.TextColor = global::Xamarin.Forms.Color.DarkGreen;
                targetDateLabel.LineBreakMode = global::Xamarin.Forms.LineBreakMode.WordWrap;
                targetDateLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                statusGrid.Children.Add(targetDateLabel);

                global::Xamarin.Forms.Label durationLabel = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Grid.SetColumn(durationLabel, 2);
                // DurationDisplay is bound as plain text with no format, so any formatting of the
                // duration has to be done by the item itself.
                durationLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "DurationDisplay");
                durationLabel.FontSize = 11;
                durationLabel.TextColor = global::Xamarin.Forms.Color.DarkGreen;
                durationLabel.LineBreakMode = global::Xamarin.Forms.LineBreakMode.WordWrap;
                // EndAndExpand right-aligns the duration within its narrow 20* column, so it sits
                // against the row's right edge.
                durationLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.EndAndExpand;
                statusGrid.Children.Add(durationLabel);
                content.Children.Add(statusGrid);

                // The content stack is added after the marker. The two never overlap because they
                // sit in separate columns.
                rowGrid.Children.Add(content);
                // The assembled grid becomes the cell's view. The cell is returned unbound,
                // because the list assigns each row's item as its binding context after creation.
                cell.View = rowGrid;
                return cell;
            }
        }
    }
}

#pragma warning restore 1591
