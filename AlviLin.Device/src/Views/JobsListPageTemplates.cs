/*
 * Builds, in code, the two templates of the grouped jobs list: a group header and a job row. The
 * header is a two-column grid. An arrow in the auto-width column flips with the group's
 * IsExpanded. The text in the remaining column is bound to the whole group through a converter.
 * Colours and the converter are read from static resources by name.
 */
using AlviLin.Device.ViewModels;
using Xamarin.Forms;

namespace AlviLin.Device.Views
{
    public partial class JobsListPage
    {
        /// <summary>
        /// A group header of the jobs list: an expand/collapse arrow and "key (n Jobs)".
        /// </summary>
        private object LoadGroupHeaderTemplate()
        {
            var grid = new Grid
            {
                BackgroundColor = (Color)GetStaticResource("AltBackgroundColor"),
                MinimumHeightRequest = 40,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition()
                }
            };

            var arrow = new Label
            {
                Text = "▸",
                TextColor = (Color)GetStaticResource("DarkButtonColor"),
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(8, 12, 0, 6)
            };
            // The trigger applies only while IsExpanded is true; when it turns false the setter is
            // undone and the text goes back to ▸.
            var expandedTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("IsExpanded"), Value = true };
            expandedTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "▾" });
            arrow.Triggers.Add(expandedTrigger);
            grid.Children.Add(arrow);

            var header = new Label
            {
                TextColor = (Color)GetStaticResource("DarkButtonColor"),
                Margin = new Thickness(0, 12, 0, 6),
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold
            };
            // The "." path binds the whole binding context, the group, and the converter turns it
            // into the text.
            header.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)GetStaticResource("DisplayFormatConverter")));
            // Column 1 is the star-width column; the arrow stays in column 0 by default.
            Grid.SetColumn(header, 1);
            grid.Children.Add(header);

            return grid;
        }

        /// <summary>
        /// A job row of the jobs list.
        /// </summary>
        private object LoadJobItemTemplate()
        {
            // Each call builds a new template object.
            return new JobRowTemplate().LoadDataTemplate();
        }
    }
}
