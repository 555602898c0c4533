/*
 * Stores a reusable output template with a name, subject, description, path and the
 * AutomationOutputType it serves, plus audit fields. It declares no validation attributes, so none
 * of its strings has a length limit or Required rule.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;

namespace AlviLin.DataDomain.Common.Models
{
    public class AutomationActionOutputTemplate : IAuditEntity
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public AlviLin.DataDomain.Common.Models.Enums.AutomationOutputType TemplateType { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedTime { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedTime { get; set; }
    }
}
