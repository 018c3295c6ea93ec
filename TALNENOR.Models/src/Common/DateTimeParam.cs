/*
 * Wraps a DateTime in a mutable object whose value is set through the constructor.
 */
using System;

namespace TALNENOR.Models.Entities.Common
{
    public class DateTimeParam {
        public DateTime Value { get; set; }

        public DateTimeParam(DateTime value) {
            Value = value;
        }
    }
}
