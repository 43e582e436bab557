/*
 * Plain data classes that nest a status code and message, a result count, and a list of results,
 * each with a confidence, formatted text, components and a latitude/longitude pair. Every
 * constructor is empty, so every member starts at its default.
 */
using System.Collections.Generic;

namespace BriveRa.Models
{
    public class OpenCageResponse
    {
        public OpenCageDataStatus status;
        public List<OpenCageReverseResult> results { get; set; }
        public int total_results { get; set; }
        public OpenCageResponse()
        {

        }
    }

    public class OpenCageDataStatus
    {
        public int code;
        public string message;
        public OpenCageDataStatus()
        {
        }
    }

    public class OpenCageReverseResult
    {
        public string confidence { get; set; }
        public string formatted { get; set; }
        public OpencageComponents components { get; set; }
        public Geometry geometry { get; set; }
        public OpenCageReverseResult()
        {

        }
    }

    public class Geometry
    {
        /// <summary>
        /// Single-precision floats keep about seven significant digits, so a longitude above 100
        /// degrees keeps roughly five decimal places.
        /// </summary>
        public float lat { get; set; }
        public float lng { get; set; }
        public Geometry()
        {

        }
    }
}
