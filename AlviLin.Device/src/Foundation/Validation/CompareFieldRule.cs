/*
 * Validates a form field against the value of another task item, looked for first among the
 * current form's items and then in the stored job, and applies the configured comparison. Check
 * reads the job through the injected data store and fills the primary target and a secondary value
 * that only Between uses. It then passes them to one private Eval method chosen by Operation.
 * CompareByTarget sets how the target text is read, and a CompareBySource of Length makes the
 * field's own text length the value compared. An empty field value or an empty primary target
 * passes, and a failed parse inside a comparison fails.
 */
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Interfaces.Validation;
using AlviLin.Device.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace AlviLin.Device.Foundation.Validation
{
    public class CompareFieldRule<T> : IValidationRule<T>
    {
        /// <summary>
        /// Supplies the job whose other tasks are searched when the target is not found on the
        /// current form.
        /// </summary>
        private IJobDataStore _jobDataStore;

        public CompareFieldRule(IJobDataStore jobDataStore)
        {
            _jobDataStore = jobDataStore;
        }

        /// <summary>
        /// Passed to the data store on every Check that has a non-empty value, before any lookup,
        /// so the job is fetched even when the target is then found on the form.
        /// </summary>
        public string JobId { get; set; }
        /// <summary>
        /// Used only by the fallback search through the job's other tasks; the on-form search
        /// matches CurrentItem's task key instead.
        /// </summary>
        public string CompareToTaskKey { get; set; }
        /// <summary>
        /// Matched by both the on-form search and the job search for the primary target.
        /// </summary>
        public string CompareToTaskItemKey { get; set; }
        /// <summary>
        /// When non-null, turns on the job search for the secondary value, and an empty result from
        /// that search makes the rule pass.
        /// </summary>
        public string SecondaryCompareToTaskKey { get; set; }
        /// <summary>
        /// When non-null, turns on the on-form search for the secondary value, which Between reads
        /// as its upper bound.
        /// </summary>
        public string SecondaryCompareToTaskItemKey { get; set; }

        /// <summary>
        /// Selects the Eval method; None passes every value, and any operation not listed in the
        /// switch fails.
        /// </summary>
        public CompareOperation Operation { get; set; }

        /// <summary>
        /// Length makes the Number and Length comparisons use the character count of the field's
        /// text instead of the text itself; Date mode ignores this and always parses the text.
        /// </summary>
        public CompareBy CompareBySource
        {
            get; set;
        }

        /// <summary>
        /// Sets how the target text is read: as a number, as its character count, or as a date; any
        /// other value makes every Eval method return false.
        /// </summary>
        public CompareBy CompareByTarget
        {
            get; set;
        }

        public string ValidationMessage
        {
            get; set;
        }

        /// <summary>
        /// An empty value passes at once. Otherwise CurrentTaskItems and CurrentItem must be set,
        /// and CurrentTask needs an Id that Guid.Parse accepts whenever a job search reaches a job
        /// item.
        /// </summary>
        public bool Check(T value)
        {
            if (string.IsNullOrEmpty($"{value}"))
                return true;

            // Blocks on the asynchronous fetch through Result; a null job or null JobItems leaves
            // the job searches empty through the null-conditional chain.
            Job job = _jobDataStore.GetItemAsync(this.JobId).Result;

            string value2 = null;
            string value3 = null;

            // Is the field we are comparing to on the same form ()
            JobTaskItemModel taskItem1 = CurrentTaskItems.FirstOrDefault(i => i.TaskKey.Equals(CurrentItem.TaskKey) && i.TaskItemKey == this.CompareToTaskItemKey);
            // The secondary item is searched for on the form only when its item key is set; both
            // on-form searches take the first item in the current task that has the matching item
            // key.
            JobTaskItemModel taskItem2 = (this.SecondaryCompareToTaskItemKey != null ? CurrentTaskItems.FirstOrDefault(i => i.TaskKey.Equals(CurrentItem.TaskKey) && i.TaskItemKey == this.SecondaryCompareToTaskItemKey) : null);

            // An on-form item whose value is empty counts as absent, so the job search below still
            // runs.
            if (taskItem1 != null) value2 = taskItem1.ItemValue.Value;
            if (taskItem2 != null) value3 = taskItem2.ItemValue.Value;

            // If it isn't then get it out of the job
            if (String.IsNullOrEmpty(value2))
            {
                // Collects the task items of every job task that is not the current task and whose
                // TaskKey matches, flattened into one list.
                var x = job?.JobItems?.Where(i => i.Id != Guid.Parse(CurrentTask.Id) && i.TaskKey == this.CompareToTaskKey).SelectMany(a => a.TaskItems).ToList();
                // Takes the first matching item with a non-empty value, so an empty entry in an
                // earlier task does not hide a filled one in a later task.
                var q = x?.FirstOrDefault(i => i.TaskItemKey == this.CompareToTaskItemKey && !String.IsNullOrEmpty(i.Value));

                if (q != null) value2 = q.Value;
            }

            // With no target to compare against there is nothing to enforce, so the rule passes.
            if (String.IsNullOrEmpty(value2))
                return true;

            // The job search for the secondary value runs only when SecondaryCompareToTaskKey is
            // set; otherwise value3 keeps whatever the form search gave, which may be null.
            if (this.SecondaryCompareToTaskKey != null)
            {
                if (String.IsNullOrEmpty(value3))
                {
                    var y = job?.JobItems?.Where(i => i.Id != Guid.Parse(CurrentTask.Id) && i.TaskKey == this.SecondaryCompareToTaskKey).SelectMany(a => a.TaskItems).ToList();
                    // Unlike the primary search, this takes the first item with the matching key
                    // even if its value is empty, and an empty result then passes the rule.
                    var r = y?.FirstOrDefault(i => i.TaskItemKey == this.SecondaryCompareToTaskItemKey);

                    if (r != null) value3 = r.Value;

                    if (String.IsNullOrEmpty(value3)) return true;
                }
            }

            // Only Between uses value3; every other operation compares against value2 alone.
            switch (this.Operation)
            {
                case CompareOperation.Equals:
                    {
                        return EvalEquals(value, value2);
                    }
                case CompareOperation.NotEquals:
                    {
                        return EvalNotEquals(value, value2);
                    }
                case CompareOperation.GreaterThan:
                    {
                        return EvalGreaterThan(value, value2);
                    }
                case CompareOperation.GreaterThanEqualTo:
                    {
                        return EvalGreaterThanEqualTo(value, value2);
                    }
                case CompareOperation.LessThan:
                    {
                        return EvalLessThan(value, value2);
                    }
                case CompareOperation.LessThanEqualTo:
                    {
                        return EvalLessThanEqualTo(value, value2);
                    }
                // If value3 is still null here, because there is no secondary task key and no
                // secondary value on the form, EvalBetween returns false in every target mode.
                case CompareOperation.Between:
                    {
                        return EvalBetween(value, value2, value3);
                    }
                case CompareOperation.None:
                    {
                        // Just evaluate true
                        return true;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// ValidatableObject reads this to decide whether a failure becomes an error or a warning.
        /// </summary>
        public ValidationMode ValidationMode
        {
            get; set;
        }

        /// <summary>
        /// The items of the form being edited, searched first for both targets; this must be set
        /// before Check.
        /// </summary>
        public ObservableCollection<JobTaskItemModel> CurrentTaskItems
        {
            get; set;
        }

        /// <summary>
        /// Its TaskKey limits the on-form search to items of the field's own task.
        /// </summary>
        public JobTaskItemModel CurrentItem
        {
            get; set;
        }

        /// <summary>
        /// Its Id, parsed as a Guid, keeps the current task out of the job search.
        /// </summary>
        public JobTaskModel CurrentTask
        {
            get; set;
        }

        /// <summary>
        /// In Number and Length target modes this compares text, not parsed numbers. With a Number
        /// target, the source text (or its length) must equal the target text exactly, so 5.0 does
        /// not equal 5.
        /// </summary>
        private bool EvalEquals(T value, string target)
        {
            // Get our source as a length, if in length mode
            int len1 = $"{value}".Length;
            // The target's length for Length mode; the null guard gives 0 when there is no target.
            int len2 = (target ?? "").Length;

            switch (this.CompareByTarget)
            {
                case CompareBy.Number:
                    if (this.CompareBySource == CompareBy.Length)
                    {
                        // Example: in source Length mode the value abcd gives 4, which passes only
                        // when the target text is exactly 4.
                        return ($"{len1}").Equals(target);
                    }
                    else
                    {
                        return ($"{value}").Equals(target);
                    }
                case CompareBy.Length:
                    if (this.CompareBySource == CompareBy.Length)
                    {
                        return len1 == len2;
                    }
                    else
                    {
                        // Example: the value 3 against the target abc passes, because the target
                        // has three characters.
                        return ($"{value}").Equals($"{len2}");
                    }
                case CompareBy.Date:
                    {
                        try
                        {
                            // DateTime.Parse uses the current culture, and a value or target that
                            // does not parse lands in the catch and fails.
                            DateTime d = DateTime.Parse($"{value}");
                            DateTime d1 = DateTime.Parse(target);

                            return (DateTime.Compare(d, d1) == 0);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Each result of EvalEquals is negated here, except that a date parse failure also returns
        /// false, so unparseable dates pass neither Equals nor NotEquals.
        /// </summary>
        private bool EvalNotEquals(T value, string target)
        {
            // Get our source as a length, if in length mode
            int len1 = $"{value}".Length;
            int len2 = (target ?? "").Length;

            switch (this.CompareByTarget)
            {
                case CompareBy.Number:
                    if (this.CompareBySource == CompareBy.Length)
                    {
                        return !($"{len1}".Equals(target));
                    }
                    else
                    {
                        return !($"{value}".Equals(target));
                    }
                case CompareBy.Length:
                    if (this.CompareBySource == CompareBy.Length)
                    {
                        return !(len1 == len2);
                    }
                    else
                    {
                        return !($"{value}".Equals($"{len2}"));
                    }
                case CompareBy.Date:
                    {
                        try
                        {
                            DateTime d = DateTime.Parse($"{value}");
                            DateTime d1 = DateTime.Parse(target);

                            return (DateTime.Compare(d, d1) != 0);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// A Number target parses both sides as doubles in the current culture, a Length target
        /// uses the target's character count, and a Date target compares parsed dates. Any
        /// exception, such as one from non-numeric text, fails the rule.
        /// </summary>
        private bool EvalGreaterThan(T value, string target)
        {
            switch (this.CompareByTarget)
            {
                case CompareBy.Number:
                    {
                        try
                        {
                            // Example: the value 12 against the target 10 gives 12 > 10, so it
                            // passes; in source Length mode the value hello counts as 5.
                            double d = (this.CompareBySource == CompareBy.Length) ? $"{value}".Length : Double.Parse($"{value}");
                            double d1 = Double.Parse(target);

                            return (d > d1);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                case CompareBy.Length:
                    {
                        try
                        {
                            double d = (this.CompareBySource == CompareBy.Length) ? $"{value}".Length : Double.Parse($"{value}");
                            // The target counts by its length here even when the source is parsed
                            // as a number, so the value 4 against the target abc passes, since 4 >
                            // 3.
                            int d1 = (target ?? "").Length;

                            return (d > d1);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                case CompareBy.Date:
                    {
                        try
                        {
                            DateTime d = DateTime.Parse($"{value}");
                            DateTime d1 = DateTime.Parse(target);

                            // DateTime.Compare is positive only when d is later, so only a
                            // strictly later date passes.
                            return (DateTime.Compare(d, d1) > 0);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Works like EvalGreaterThan with an inclusive test, so the value 10 against the target 10
        /// passes.
        /// </summary>
        private bool EvalGreaterThanEqualTo(T value, string target)
        {
            switch (this.CompareByTarget)
            {
                case CompareBy.Number:
                    {
                        try
                        {
                            double d = (this.CompareBySource == CompareBy.Length) ? $"{value}".Length : Double.Parse($"{value}");
                            double d1 = Double.Parse(target);

                            return (d >= d1);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                case CompareBy.Length:
                    {
                        try
                        {
                            double d = (this.CompareBySource == CompareBy.Length) ? $"{value}".Length : Double.Parse($"{value}");
                            int d1 = (target ?? "").Length;

                            return (d >= d1);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                case CompareBy.Date:
                    {
                        try
                        {
                            DateTime d = DateTime.Parse($"{value}");
                            DateTime d1 = DateTime.Parse(target);

                            return (DateTime.Compare(d, d1) >= 0);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Works like EvalGreaterThan with a strict less-than test: the value 9 against the target
        /// 10 passes, but 10 does not.
        /// </summary>
        private bool EvalLessThan(T value, string target)
        {
            switch (this.CompareByTarget)
            {
                case CompareBy.Number:
                    {
                        try
                        {
                            double d = (this.CompareBySource == CompareBy.Length) ? $"{value}".Length : Double.Parse($"{value}");
                            double d1 = Double.Parse(target);

                            return (d < d1);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                case CompareBy.Length:
                    {
                        try
                        {
                            double d = (this.CompareBySource == CompareBy.Length) ? $"{value}".Length : Double.Parse($"{value}");
                            int d1 = (target ?? "").Length;

                            return (d < d1);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                case CompareBy.Date:
                    {
                        try
                        {
                            DateTime d = DateTime.Parse($"{value}");
                            DateTime d1 = DateTime.Parse(target);

                            return (DateTime.Compare(d, d1) < 0);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// The inclusive form of EvalLessThan, so a value equal to the target passes.
        /// </summary>
        private bool EvalLessThanEqualTo(T value, string target)
        {
            switch (this.CompareByTarget)
            {
                case CompareBy.Number:
                    {
                        try
                        {
                            double d = (this.CompareBySource == CompareBy.Length) ? $"{value}".Length : Double.Parse($"{value}");
                            double d1 = Double.Parse(target);

                            return (d <= d1);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                case CompareBy.Length:
                    {
                        try
                        {
                            double d = (this.CompareBySource == CompareBy.Length) ? $"{value}".Length : Double.Parse($"{value}");
                            int d1 = (target ?? "").Length;

                            return (d <= d1);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                case CompareBy.Date:
                    {
                        try
                        {
                            DateTime d = DateTime.Parse($"{value}");
                            DateTime d1 = DateTime.Parse(target);

                            return (DateTime.Compare(d, d1) <= 0);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Both ends are inclusive. The lower bound comes from value2 and the upper from value3,
        /// and they are never swapped, so a lower bound above the upper bound fails every value.
        /// </summary>
        private bool EvalBetween(T value, string lower, string upper)
        {
            switch (this.CompareByTarget)
            {
                case CompareBy.Number:
                    {
                        try
                        {
                            // Example: with bounds 5 and 10, both the value 7 and the value 10
                            // pass.
                            double d = (this.CompareBySource == CompareBy.Length) ? $"{value}".Length : Double.Parse($"{value}");
                            double l = Double.Parse(lower);
                            double u = Double.Parse(upper);

                            return (d >= l && d <= u);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                case CompareBy.Length:
                    {
                        try
                        {
                            double d = (this.CompareBySource == CompareBy.Length) ? $"{value}".Length : Double.Parse($"{value}");

                            // The bounds are the lengths of the two target texts, so bounds ab and
                            // abcde give 2 to 5 and a source length of 3 passes.
                            return (d >= lower.Length && d <= upper.Length);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                case CompareBy.Date:
                    {
                        try
                        {
                            DateTime d = DateTime.Parse($"{value}");
                            // The bounds are interpolated, so a null bound becomes empty text,
                            // fails to parse and fails the rule.
                            DateTime l = DateTime.Parse($"{lower}");
                            DateTime u = DateTime.Parse($"{upper}");

                            return (DateTime.Compare(d, l) >= 0 && DateTime.Compare(d, u) <= 0);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                default:
                    return false;
            }
        }
    }
}
