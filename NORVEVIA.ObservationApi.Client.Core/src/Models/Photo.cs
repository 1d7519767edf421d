/*
 * A photo record holding identifier, creation time, creating user, file name and ETag.
 */
using System;
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class Photo : IDbTable {
        public string PhotoId { get; set; }
        public DateTime DateTimeCreated { get; set; }
        public string UserId { get; set; }
        public string FileName { get; set; }
        public string ETag { get; set; }
    }
}
