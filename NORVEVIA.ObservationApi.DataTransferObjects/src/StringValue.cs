/*
 * Carries a text observation value as a Value subtype.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class StringValue : Value
    {
        public string String { get; set; }
    }
}
