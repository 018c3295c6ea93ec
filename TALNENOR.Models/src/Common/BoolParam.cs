/*
 * Wraps a bool in a mutable object whose value is set through the constructor.
 */
namespace TALNENOR.Models.Entities.Common
{
    public class BoolParam {
        public bool Value { get; set; }

        public BoolParam(bool value) {
            Value = value;
        }
    }
}
