/*
 * Pairs a job location with its job and reads display values through both of them on every access.
 * Neither constructor argument is checked, so a null argument only fails on the first property
 * read.
 */
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.Spatial;

namespace AlviLin.Device.Models
{
    public class JobLocationModel
    {
        public JobLocation Location { get; }
        public JobModel JobModel { get; }

        public JobLocationModel(JobLocation location, JobModel job)
        {
            Location = location;
            JobModel = job;
        }

        public string Id => Location.Id.ToString();
        public string JobId => JobModel.Id;
        /// <summary>
        /// For example, Number 42 with Description "Pump" gives "42 - Pump".
        /// </summary>
        public string JobDescription => $"{JobModel.Number} - {JobModel.Description}";
        public string JobCurrentStatus => JobModel.CurrentStatus;

        public string MarkerColor => JobModel.MarkerColor;

        public GeoPoint GPS => Location.GPS;
    }
}
