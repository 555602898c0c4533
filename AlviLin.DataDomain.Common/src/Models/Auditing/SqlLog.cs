/*
 * Row that records one SQL statement with its parameters, the application, environment and source
 * that ran it, an optional execution time, and who created it and when. The database assigns Id on
 * insert.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AlviLin.DataDomain.Common.Models.Auditing
{
    public class SqlLog
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public string SQL { get; set; }

        public string Parameters { get; set; }

        public bool HasParamters { get; set; }

        public string ApplicationName { get; set; }

        public string EnvironmentName { get; set; }
               
        public string Source { get; set; }
        public int? ExecutionTime { get; set; }

        public string CreatedBy { get; set; }
        public DateTime CreatedTime { get; set; }
    }
}
