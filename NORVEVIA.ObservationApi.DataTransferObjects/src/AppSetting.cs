/*
 * Carries one named application setting as a required name and an optional value.
 */
using System.ComponentModel.DataAnnotations;


namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class AppSetting
    {
        [Required]
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
