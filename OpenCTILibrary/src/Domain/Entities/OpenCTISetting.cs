namespace OpenCTILibrary.Domain.Entities
{
    /// <summary>
    /// A single key/value pair for settings lists and JSON.
    /// </summary>
    public class OpenCTISetting //for Web JSON Serialization
    {
        public string Key {get; set;}
        public string Value {get; set;}
    }
}
