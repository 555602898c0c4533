#pragma warning disable 1591

namespace AlviLin.DataDomain.Common.Models.ValidationRules {

	/// <summary>
	/// Holds the settings for comparing one field against other task fields, each given as a task
	/// key plus task item key pair, with a second such pair in the Secondary properties. Operation
	/// picks the comparison and CompareBySource/CompareByTarget pick how each side is read. The
	/// class only carries these settings and performs no comparison itself.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class CompareFieldsValidationRule : AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule {
		public const string TypeName = "COMPARE FIELDS";

		/// <summary>
		/// Each validation rule constructor writes its own TypeName into Type and sets
		/// ValidationMessage to an empty string, so a new rule never starts with a null message;
		/// callers wanting text overwrite it after construction.
		/// </summary>
		public CompareFieldsValidationRule() {
			this.Type = AlviLin.DataDomain.Common.Models.ValidationRules.CompareFieldsValidationRule.TypeName;
			this.ValidationMessage = "";
		}
		/// <summary>
		/// All four key properties are capped at 50 characters by MaxLength, which data annotation
		/// validation and an Entity Framework mapping can both read.
		/// </summary>
		[global::System.ComponentModel.DataAnnotations.MaxLength(50)]
		[global::System.Runtime.Serialization.DataMember()]
		public string CompareToTaskKey { get; set; }
		[global::System.ComponentModel.DataAnnotations.MaxLength(50)]
		[global::System.Runtime.Serialization.DataMember()]
		public string CompareToTaskItemKey { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.MaxLength(50)]
		public string SecondaryCompareToTaskKey { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.MaxLength(50)]
		public string SecondaryCompareToTaskItemKey { get; set; }
		/// <summary>
		/// Operation accepts any CompareOperation value; nothing here checks it against the
		/// CompareBy settings below.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public AlviLin.DataDomain.Common.Models.Enums.CompareOperation Operation { get; set; }
		/// <summary>
		/// Source and target each get their own CompareBy setting, so the two sides of the
		/// comparison can be read in different ways.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public AlviLin.DataDomain.Common.Models.Enums.CompareBy CompareBySource { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public AlviLin.DataDomain.Common.Models.Enums.CompareBy CompareByTarget { get; set; }
	}

	/// <summary>
	/// Holds only the limit. A rule built with the parameterless constructor and never assigned has
	/// MaxLength 0, because int defaults to zero and Required accepts any int value.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class MaxLengthValidationRule : AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule {
		public const string TypeName = "MAX LENGTH";

		public MaxLengthValidationRule() {
			this.Type = AlviLin.DataDomain.Common.Models.ValidationRules.MaxLengthValidationRule.TypeName;
			this.ValidationMessage = "";
		}
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Required()]
		public int MaxLength { get; set; }
	}

	/// <summary>
	/// Same shape as the max-length rule with MinLength as the bound; the same zero default applies
	/// when the property is never set.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class MinLengthValidationRule : AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule {
		public const string TypeName = "MIN LENGTH";

		public MinLengthValidationRule() {
			this.Type = AlviLin.DataDomain.Common.Models.ValidationRules.MinLengthValidationRule.TypeName;
			this.ValidationMessage = "";
		}
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Required()]
		public int MinLength { get; set; }
	}

	/// <summary>
	/// Carries no settings of its own; the kind of check is conveyed entirely by the Type value the
	/// constructor sets.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class NumbersOnlyValidationRule : AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule {
		public const string TypeName = "NUMERIC ONLY";

		public NumbersOnlyValidationRule() {
			this.Type = AlviLin.DataDomain.Common.Models.ValidationRules.NumbersOnlyValidationRule.TypeName;
			this.ValidationMessage = "";
		}
	}

	/// <summary>
	/// RegExFormat holds the pattern as plain text; nothing here compiles or checks it, so an
	/// invalid pattern is stored as given.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class RegexValidationRule : AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule {
		public const string TypeName = "REGULAR EXPRESSION";

		public RegexValidationRule() {
			this.Type = AlviLin.DataDomain.Common.Models.ValidationRules.RegexValidationRule.TypeName;
			this.ValidationMessage = "";
		}
		[global::System.ComponentModel.DataAnnotations.Required()]
		[global::System.Runtime.Serialization.DataMember()]
		public string RegExFormat { get; set; }
	}

	/// <summary>
	/// Like the numeric rule, it has no members beyond the inherited ones and is identified only
	/// through its Type string.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class RequiredValidationRule : AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule {
		public const string TypeName = "IS REQUIRED";

		public RequiredValidationRule() {
			this.Type = AlviLin.DataDomain.Common.Models.ValidationRules.RequiredValidationRule.TypeName;
			this.ValidationMessage = "";
		}
	}

	/// <summary>
	/// Stores a CompareOperation with two lengths, Length1 and Length2, whatever Operation holds;
	/// how many of them a given operation uses is not decided by this class.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class StringLengthValidationRule : AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule {
		public const string TypeName = "LENGTH";

		public StringLengthValidationRule() {
			this.Type = AlviLin.DataDomain.Common.Models.ValidationRules.StringLengthValidationRule.TypeName;
			this.ValidationMessage = "";
		}
		[global::System.Runtime.Serialization.DataMember()]
		public AlviLin.DataDomain.Common.Models.Enums.CompareOperation Operation { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Required()]
		public int Length1 { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Required()]
		public int Length2 { get; set; }
	}

	/// <summary>
	/// Bounds are doubles, so integral and fractional values fit the same rule; the class does not
	/// relate MinValue to MaxValue, so their order is up to whoever sets them.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class ValueRangeValidationRule : AlviLin.DataDomain.Common.Models.Abstract.InputValidationRule {
		public const string TypeName = "VALUE RANGE";

		public ValueRangeValidationRule() {
			this.Type = AlviLin.DataDomain.Common.Models.ValidationRules.ValueRangeValidationRule.TypeName;
			this.ValidationMessage = "";
		}
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Required()]
		public double MinValue { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Required()]
		public double MaxValue { get; set; }
	}
}
namespace AlviLin.DataDomain.Common.Models.Spatial {

	/// <summary>
	/// Every component is nullable, so a point can exist with some or all values missing, and a
	/// default instance has all three null. It has no id property, so JobItem.GPS refers to it with
	/// no foreign key, and unlike most classes here it carries no DataContract attribute.
	/// </summary>
	public class GeoPoint {
		[global::System.Runtime.Serialization.DataMember()]
		public double? Latitude { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public double? Longitude { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public double? Hdop { get; set; }
	}
}
namespace AlviLin.DataDomain.Common.Models.RuleActions {

	/// <summary>
	/// Targets the workflow item to add through a nullable long id and a ForeignKey-linked
	/// navigation property, so the action can exist with no target at all (null id).
	/// </summary>
	[global::System.Runtime.Serialization.DataContract()]
	public class AddWorkflowTaskRuleAction : AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction {
		public const string TypeName = "Add";

		/// <summary>
		/// Every rule action constructor writes its TypeName into the inherited Type, so the string
		/// carried by an action names its subclass; changing a TypeName constant changes that
		/// string for every new instance.
		/// </summary>
		public AddWorkflowTaskRuleAction() {
			this.Type = AlviLin.DataDomain.Common.Models.RuleActions.AddWorkflowTaskRuleAction.TypeName;
		}
		[global::System.Runtime.Serialization.DataMember()]
		public long? WorkflowItemToAddId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("WorkflowItemToAddId")]
		public virtual AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem WorkflowItemToAdd { get; set; }
	}

	/// <summary>
	/// Names the new assignee only by the UserId string; there is no navigation property, so
	/// resolving the user is left to whoever reads the id.
	/// </summary>
	public class ChangeAssigneeWorkflowTaskRuleAction : AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction {
		public const string TypeName = "ChangeAssignee";

		public ChangeAssigneeWorkflowTaskRuleAction() {
			this.Type = AlviLin.DataDomain.Common.Models.RuleActions.ChangeAssigneeWorkflowTaskRuleAction.TypeName;
		}
		[global::System.Runtime.Serialization.DataMember()]
		public string UserId { get; set; }
	}

	/// <summary>
	/// WorkCycleStatusId is a non-nullable long, so an action created and never assigned holds
	/// status id 0 rather than no status.
	/// </summary>
	public class ChangeStatusWorkflowTaskRuleAction : AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction {
		public const string TypeName = "ChangeStatus";

		public ChangeStatusWorkflowTaskRuleAction() {
			this.Type = AlviLin.DataDomain.Common.Models.RuleActions.ChangeStatusWorkflowTaskRuleAction.TypeName;
		}
		[global::System.Runtime.Serialization.DataMember()]
		public long WorkCycleStatusId { get; set; }
	}

	/// <summary>
	/// Built like the add action but for removal: a nullable id plus a ForeignKey navigation to the
	/// WorkflowItem to delete.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract()]
	public class DeleteWorkflowTaskRuleAction : AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction {
		public const string TypeName = "Remove";

		public DeleteWorkflowTaskRuleAction() {
			this.Type = AlviLin.DataDomain.Common.Models.RuleActions.DeleteWorkflowTaskRuleAction.TypeName;
		}
		[global::System.Runtime.Serialization.DataMember()]
		public long? WorkflowItemToDeleteId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("WorkflowItemToDeleteId")]
		public virtual AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem WorkflowItemToDelete { get; set; }
	}

	/// <summary>
	/// Targets the task item to hide by its string key rather than an entity reference; unlike the
	/// show action, that key carries no length limit.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract()]
	public class HideWorkflowTaskRuleAction : AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction {
		public const string TypeName = "Hide";

		public HideWorkflowTaskRuleAction() {
			this.Type = AlviLin.DataDomain.Common.Models.RuleActions.HideWorkflowTaskRuleAction.TypeName;
		}
		[global::System.Runtime.Serialization.DataMember()]
		public string WorkflowTaskItemKeyToHide { get; set; }
	}

	/// <summary>
	/// Describes where a value comes from and where it goes. The source side offers many
	/// alternatives side by side (asset type, attribute, user, contact, location and organisation
	/// property names, another task item key, a static value, an expression) next to the DataSource
	/// enum, and the target side does the same next to PrePopulationTarget. The class stores all of
	/// them and enforces none of the pairings.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract()]
	public class PopulateWorkflowTaskRuleAction : AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction {
		public const string TypeName = "Populate";

		public PopulateWorkflowTaskRuleAction() {
			this.Type = AlviLin.DataDomain.Common.Models.RuleActions.PopulateWorkflowTaskRuleAction.TypeName;
		}
		/// <summary>
		/// DataSource sits alongside every source field; nothing here clears the fields that don't
		/// match it.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public AlviLin.DataDomain.Common.Models.Enums.DataSource DataSource { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public long? SourceAssetTypeId { get; set; }
		/// <summary>
		/// SourceAssetType and SourceAttribute each pair with a nullable id through ForeignKey, so
		/// either can be left null.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("SourceAssetTypeId")]
		public virtual AssetType SourceAssetType { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public long? SourceAttributeId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("SourceAttributeId")]
		public virtual PrePopulationAttribute SourceAttribute { get; set; }
		/// <summary>
		/// The four Property strings are plain text; no navigation or foreign key ties them to any
		/// entity.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public string SourceAssignedUserProperty { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string SourceJobContactProperty { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string SourceJobLocationProperty { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string SourceJobOrganisationProperty { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string SourceWorkflowTaskItemKey { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string SourceStaticValue { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string SourceExpression { get; set; }
		/// <summary>
		/// The target side mirrors the source side: PrePopulationTarget next to an attribute (id
		/// plus navigation), a task item key, and an asset type (id plus navigation).
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public AlviLin.DataDomain.Common.Models.Enums.DataTarget PrePopulationTarget { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public long? TargetAttributeId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("TargetAttributeId")]
		public virtual PrePopulationAttribute TargetAttribute { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string TargetWorkflowTaskItemKey { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public long? TargetAssetTypeId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("TargetAssetTypeId")]
		public virtual AssetType TargetAssetType { get; set; }
	}

	/// <summary>
	/// WorkflowTaskItemKeyToShow is limited to 50 characters by StringLength, the same size as the
	/// MaxLength on keys in the compare rule.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract()]
	public class ShowWorkflowTaskRuleAction : AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction {
		public const string TypeName = "Show";

		public ShowWorkflowTaskRuleAction() {
			this.Type = AlviLin.DataDomain.Common.Models.RuleActions.ShowWorkflowTaskRuleAction.TypeName;
		}
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.StringLength(50)]
		public string WorkflowTaskItemKeyToShow { get; set; }
	}

	/// <summary>
	/// Combines a task item key to toggle with the same set of source fields as the populate
	/// action, plus PrePopulateOnHide, but has no target fields.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract()]
	public class ToggleVisibilityWorkflowTaskRuleAction : AlviLin.DataDomain.Common.Models.Abstract.WorkflowTaskRuleAction {
		public const string TypeName = "ToggleVisibility";

		public ToggleVisibilityWorkflowTaskRuleAction() {
			this.Type = AlviLin.DataDomain.Common.Models.RuleActions.ToggleVisibilityWorkflowTaskRuleAction.TypeName;
		}
		[global::System.Runtime.Serialization.DataMember()]
		public string WorkflowTaskItemKeyToToggle { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public AlviLin.DataDomain.Common.Models.Enums.DataSource DataSource { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public long? SourceAssetTypeId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("SourceAssetTypeId")]
		public virtual AssetType SourceAssetType { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public long? SourceAttributeId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("SourceAttributeId")]
		public virtual PrePopulationAttribute SourceAttribute { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string SourceAssignedUserProperty { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string SourceJobContactProperty { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string SourceJobLocationProperty { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string SourceJobOrganisationProperty { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string SourceWorkflowTaskItemKey { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string SourceStaticValue { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string SourceExpression { get; set; }
		/// <summary>
		/// PrePopulateOnHide is false for any action that never sets it, since bool defaults to
		/// false.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public bool PrePopulateOnHide { get; set; }
	}
}
namespace AlviLin.DataDomain.Common.Models.MediaTypes {

	/// <summary>
	/// Each media subclass adds no members and differs from the others only in the TypeName it
	/// writes into the inherited Type during construction.
	/// </summary>
	public class File : AlviLin.DataDomain.Common.Models.Abstract.Media {
		public const string TypeName = "FILE";

		public File() {
			this.Type = AlviLin.DataDomain.Common.Models.MediaTypes.File.TypeName;
		}
	}

	public class Image : AlviLin.DataDomain.Common.Models.Abstract.Media {
		public const string TypeName = "IMAGE";

		public Image() {
			this.Type = AlviLin.DataDomain.Common.Models.MediaTypes.Image.TypeName;
		}
	}

	public class Video : AlviLin.DataDomain.Common.Models.Abstract.Media {
		public const string TypeName = "VIDEO";

		public Video() {
			this.Type = AlviLin.DataDomain.Common.Models.MediaTypes.Video.TypeName;
		}
	}
}
namespace AlviLin.DataDomain.Common.Models.JobModels {

	/// <summary>
	/// Guid-keyed, soft-deletable, audited job record that holds contacts, locations, attributes,
	/// items, assets, attachments and history events, and points to its status, assignee,
	/// workstream, workflow and outcome user. Reference tracking is on so the back-links from each
	/// child to Job don't loop during serialization.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class Job : AlviLin.DataDomain.Common.Models.Auditing.Interfaces.IComplianceAuditEntity, AlviLin.DataDomain.Common.Models.Auditing.Interfaces.IAuditEntity, AlviLin.DataDomain.Common.Sync.ISyncEntity<global::System.Guid>, AlviLin.DataDomain.Common.Sync.ISoftDelete {

		/// <summary>
		/// Only JobContacts is created here; every other collection stays null until something
		/// assigns or loads it, so adding to JobItems, JobLocations or the others on a fresh Job
		/// needs the collection created first.
		/// </summary>
		public Job() {
			this.JobContacts = new global::System.Collections.Generic.HashSet<AlviLin.DataDomain.Common.Models.JobModels.JobContact>();
		}
		/// <summary>
		/// Chains to the parameterless constructor first so JobContacts exists, then sets Number
		/// and CreateVersion, whose setters are private. For example new Job("1.0", 42) yields
		/// Number 42, CreateVersion "1.0" and an empty JobContacts set.
		/// </summary>
		public Job(string version, long number) : this() {
			this.CreateVersion = version;
			this.Number = number;
		}
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.Guid Id { get; set; }
		/// <summary>
		/// Soft-delete flag for ISoftDelete; false on a new Job.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public bool IsDeleted { get; set; }
		/// <summary>
		/// Number has a private setter, so ordinary callers can only give it a value through the
		/// two-argument constructor.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public long Number { get; private set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string Description { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public virtual global::System.Collections.Generic.ICollection<global::AlviLin.DataDomain.Common.Models.Abstract.Media> Attachments { get; set; }
		/// <summary>
		/// Each foreign key below is nullable, so a Job can exist without a status, assignee,
		/// workstream or workflow; the ForeignKey attribute names the scalar property behind each
		/// navigation, and renaming one of those properties means updating the string too.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public long? CurrentStatusId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("CurrentStatusId")]
		public virtual WorkCycleStatus CurrentStatus { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string AssignedUserId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("AssignedUserId")]
		public virtual global::AlviLin.DataDomain.Common.Models.Identity.AlviLinUser AssignedUser { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public long? WorkstreamId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("WorkstreamId")]
		public virtual Workstream Workstream { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public long? WorkflowId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("WorkflowId")]
		public virtual Workflow Workflow { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public virtual global::System.Collections.Generic.ICollection<global::AlviLin.DataDomain.Common.Models.JobModels.JobItem> JobItems { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public virtual global::System.Collections.Generic.ICollection<global::AlviLin.DataDomain.Common.Models.JobModels.JobAttribute> JobAttributes { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public virtual global::System.Collections.Generic.ICollection<global::AlviLin.DataDomain.Common.Models.JobModels.JobContact> JobContacts { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public virtual global::System.Collections.Generic.ICollection<global::AlviLin.DataDomain.Common.Models.JobModels.JobLocation> JobLocations { get; set; }
		/// <summary>
		/// JobAssets is a plain collection with no matching id property or ForeignKey attribute on
		/// Job.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public virtual global::System.Collections.Generic.ICollection<Asset> JobAssets { get; set; }
		/// <summary>
		/// CreateVersion is limited to 8 characters by StringLength and, like Number, is set by
		/// ordinary callers only through the constructor; the constructor itself accepts a longer
		/// string, which then fails only when the annotation is validated.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.StringLength(8)]
		public string CreateVersion { get; private set; }
		/// <summary>
		/// Planned and Schedule windows are each a nullable pair; nothing here requires From to
		/// precede To or both ends to be present.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.DateTime? PlannedFrom { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.DateTime? PlannedTo { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.DateTime? ScheduleFrom { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.DateTime? ScheduleTo { get; set; }
		/// <summary>
		/// Outcome, OutcomeById/OutcomeBy and OutcomeTime are independent properties; setting one
		/// does not fill the others.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public string Outcome { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string OutcomeById { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("OutcomeById")]
		public virtual global::AlviLin.DataDomain.Common.Models.Identity.AlviLinUser OutcomeBy { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.DateTime? OutcomeTime { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public virtual global::System.Collections.Generic.ICollection<global::AlviLin.DataDomain.Common.Models.Auditing.JobHistoryEvent> JobHistoryEvents { get; set; }
		/// <summary>
		/// CurrentStatusModifiedTime is separate from ModifiedTime, and nothing in this class
		/// updates it when CurrentStatusId changes.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.DateTime? CurrentStatusModifiedTime { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public bool RequiredLongTerm { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string CreatedBy { get; set; }
		/// <summary>
		/// CreatedTime and ModifiedTime are non-nullable, so an entity whose audit fields are never
		/// filled carries DateTime.MinValue rather than null.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.DateTime CreatedTime { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string ModifiedBy { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.DateTime ModifiedTime { get; set; }
	}

	/// <summary>
	/// A named, typed string value attached to a Job through a nullable JobId, so an attribute can
	/// also exist without a job. Value stays text whatever Type says, and IsDisplayedInGrid is a
	/// per-attribute flag.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract()]
	public class JobAttribute : AlviLin.DataDomain.Common.Models.Interface.IDataAttribute, AlviLin.DataDomain.Common.Models.Auditing.Interfaces.IAuditEntity, AlviLin.DataDomain.Common.Sync.ISyncEntity<global::System.Guid>, AlviLin.DataDomain.Common.Sync.ISoftDelete {
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.Guid Id { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string Name { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string Type { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string Value { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string CreatedBy { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.DateTime CreatedTime { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string ModifiedBy { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.DateTime ModifiedTime { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public bool IsDeleted { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public bool IsDisplayedInGrid { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.Guid? JobId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("JobId")]
		public virtual global::AlviLin.DataDomain.Common.Models.JobModels.Job Job { get; set; }
	}

	/// <summary>
	/// Adds no members; a bulk task differs from other JobItem subclasses only by its runtime type,
	/// which the KnownType list on JobItem lets the serializer restore.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class JobBulkTask : AlviLin.DataDomain.Common.Models.JobModels.JobItem {

		public JobBulkTask() {
		}
	}

	/// <summary>
	/// A Contact tied to a Job through a nullable JobId and its ForeignKey navigation;
	/// Job.JobContacts holds the other end of this link.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class JobContact : AlviLin.DataDomain.Common.Models.Abstract.Contact {

		public JobContact() {
		}
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.Guid? JobId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("JobId")]
		public virtual global::AlviLin.DataDomain.Common.Models.JobModels.Job Job { get; set; }
	}

	/// <summary>
	/// Like JobBulkTask, a JobItem subclass with no members of its own, told apart only by type.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class JobCustomTask : AlviLin.DataDomain.Common.Models.JobModels.JobItem {

		public JobCustomTask() {
		}
	}

	/// <summary>
	/// A saved, named job query with its parameters and grid options, a Sequence, favourite and
	/// shared flags, and an owning AlviLinUser. Its key is an int rather than the Guid used by the
	/// job entities, and it implements only IAuditEntity.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class JobFilter : AlviLin.DataDomain.Common.Models.Auditing.Interfaces.IAuditEntity {
		[global::System.Runtime.Serialization.DataMember()]
		public int Id { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string Name { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string ReportQuery { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string ReportParams { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string GridOption { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public int Sequence { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public bool IsFavourite { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public bool IsShared { get; set; }
		/// <summary>
		/// The owning user has a navigation property but no id property or ForeignKey attribute in
		/// this class.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public virtual global::AlviLin.DataDomain.Common.Models.Identity.AlviLinUser AlviLinUser { get; set; }
		/// <summary>
		/// These four audit properties lack DataMember, and because the class is a DataContract,
		/// DataContractSerializer leaves them out: a serialized filter does not carry them and a
		/// deserialized one has them at their defaults.
		/// </summary>
		public string CreatedBy { get; set; }
		public global::System.DateTime CreatedTime { get; set; }
		public string ModifiedBy { get; set; }
		public global::System.DateTime ModifiedTime { get; set; }
		/// <summary>
		/// Tags starts as an empty List, so a filter built with new can take tags without a null
		/// check; DataContractSerializer does not run this initializer, so a deserialized filter
		/// whose data has no Tags keeps it null.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.Collections.Generic.ICollection<global::AlviLin.DataDomain.Common.Models.JobModels.JobFilterTags> Tags { get; set; } = new global::System.Collections.Generic.List<AlviLin.DataDomain.Common.Models.JobModels.JobFilterTags>();

		public JobFilter() {
		}
	}

	/// <summary>
	/// Join entity between JobFilter and Tag, holding both int ids alongside both navigations, with
	/// no data-contract attributes of its own.
	/// </summary>
	public class JobFilterTags {
		public int JobFilterId { get; set; }
		public AlviLin.DataDomain.Common.Models.JobModels.JobFilter JobFilter { get; set; }
		public int TagId { get; set; }
		public Tag Tag { get; set; }

		public JobFilterTags() {
		}
	}

	/// <summary>
	/// The KnownType attributes list the four concrete subclasses so DataContractSerializer can
	/// read and write them where a JobItem is declared, such as in Job.JobItems; a subclass missing
	/// from this list cannot be deserialized through that declared type.
	/// </summary>
	[global::System.Runtime.Serialization.KnownType(typeof(AlviLin.DataDomain.Common.Models.JobModels.JobCustomTask))]
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	[global::System.Runtime.Serialization.KnownType(typeof(AlviLin.DataDomain.Common.Models.JobModels.JobTask))]
	[global::System.Runtime.Serialization.KnownType(typeof(AlviLin.DataDomain.Common.Models.JobModels.JobTaskSet))]
	[global::System.Runtime.Serialization.KnownType(typeof(AlviLin.DataDomain.Common.Models.JobModels.JobBulkTask))]
	public abstract class JobItem : AlviLin.DataDomain.Common.Models.Auditing.Interfaces.IComplianceAuditEntity, AlviLin.DataDomain.Common.Models.Auditing.Interfaces.IAuditEntity, AlviLin.DataDomain.Common.Sync.ISyncEntity<global::System.Guid>, AlviLin.DataDomain.Common.Sync.ISoftDelete {
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.Guid Id { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string Name { get; set; }
		/// <summary>
		/// TaskKey has no length limit here, unlike the task keys in the compare rule.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public string TaskKey { get; set; }
		/// <summary>
		/// Sequence is a plain int; nothing here prevents two items sharing a value.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public int Sequence { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public bool IsAdHoc { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.Guid? JobId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("JobId")]
		public virtual global::AlviLin.DataDomain.Common.Models.JobModels.Job Job { get; set; }
		/// <summary>
		/// GPS may be null, and each of its components may be null in turn.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public global::AlviLin.DataDomain.Common.Models.Spatial.GeoPoint GPS { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.Guid? AssetId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("AssetId")]
		public virtual Asset Asset { get; set; }
		/// <summary>
		/// The ForeignKey attribute below names WorkflowItem_Id as a string, so renaming this
		/// property means updating that string as well.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public long? WorkflowItem_Id { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("WorkflowItem_Id")]
		public virtual global::AlviLin.DataDomain.Common.Models.Abstract.WorkflowItem WorkflowItem { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public virtual global::System.Collections.Generic.ICollection<global::AlviLin.DataDomain.Common.Models.JobModels.JobTaskItem> TaskItems { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public virtual global::System.Collections.Generic.ICollection<global::AlviLin.DataDomain.Common.Models.JobModels.JobTaskNote> Notes { get; set; }
		/// <summary>
		/// Attachments mirrors Job.Attachments, so media can hang off a job or off one of its
		/// items.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public virtual global::System.Collections.Generic.ICollection<global::AlviLin.DataDomain.Common.Models.Abstract.Media> Attachments { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string CreatedBy { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.DateTime CreatedTime { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public string ModifiedBy { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.DateTime ModifiedTime { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public bool RequiredLongTerm { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public bool IsDeleted { get; set; }
		/// <summary>
		/// Discriminator is an ordinary settable string; nothing in this class keeps it in line
		/// with the runtime subclass.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public string Discriminator { get; set; }
	}

	/// <summary>
	/// A Location tied to a Job, and optionally to a LocationRegister entry through the nullable
	/// LocationRegisterId.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class JobLocation : AlviLin.DataDomain.Common.Models.Abstract.Location {

		public JobLocation() {
		}
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.Guid? JobId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("JobId")]
		public virtual global::AlviLin.DataDomain.Common.Models.JobModels.Job Job { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public long? LocationRegisterId { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Schema.ForeignKey("LocationRegisterId")]
		public virtual LocationRegister LocationRegister { get; set; }
		/// <summary>
		/// Precision and Confidence are limited to 0.0–1.0 by Range, checked as float; null passes
		/// the Range check, so either may be left unset, while for example 1.5 fails validation.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Range(typeof(float), "0.0", "1.0")]
		public float? Precision { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		[global::System.ComponentModel.DataAnnotations.Range(typeof(float), "0.0", "1.0")]
		public float? Confidence { get; set; }
	}

	/// <summary>
	/// Adds a WorkCycleStatus, a TaskState and membership of a JobTaskSet to the common JobItem
	/// fields.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true)]
	public class JobTask : AlviLin.DataDomain.Common.Models.JobModels.JobItem {
		/// <summary>
		/// Status has no id property or ForeignKey attribute beside it, unlike Job.CurrentStatus,
		/// and it is not virtual.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public WorkCycleStatus Status { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public AlviLin.DataDomain.Common.Models.Enums.TaskState State { get; set; }
		/// <summary>
		/// JobTaskSet and JobTaskSetId are declared with no ForeignKey attribute between them, and
		/// the id is nullable so a task can stand outside any set.
		/// </summary>
		[global::System.Runtime.Serialization.DataMember()]
		public virtual global::AlviLin.DataDomain.Common.Models.JobModels.JobTaskSet JobTaskSet { get; set; }
		[global::System.Runtime.Serialization.DataMember()]
		public global::System.Guid? JobTaskSetId { get; set; }

		public JobTask() {
		}
	}
}
#pragma warning restore 1591
