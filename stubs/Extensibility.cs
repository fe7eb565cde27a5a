// Stand-in for the trace engine's SDK types DataCookerPath, DataOutputAttribute and SourceDataCooking.
namespace Microsoft.Performance.SDK.Extensibility
{
    /// <summary>
    /// Identifies a data cooker by its source parser and its own id.
    /// </summary>
    public record DataCookerPath(string SourceParserId, string DataCookerId);
}

namespace Microsoft.Performance.SDK.Extensibility.DataCooking
{
    using System;

    /// <summary>
    /// Marks a property that a data cooker outputs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DataOutputAttribute : Attribute
    {
    }

    public static class SourceDataCooking
    {
        /// <summary>
        /// How a cooker's data is produced: once complete, or in chunks as events arrive.
        /// </summary>
        public enum DataProductionStrategy
        {
            Default,
            ProducesChunkedData,
        }
    }
}
