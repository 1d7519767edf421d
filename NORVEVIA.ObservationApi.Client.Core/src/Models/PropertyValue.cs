/*
 * One observed value of a property for an item in an observation round, recorded with user and
 * time, plus flags for the sync state. The typed Value is marked Ignore, so SQLite does not map
 * it. IsNew and IsDeleted guard each other, so neither can become true while the other is true.
 */
using SQLite;
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class PropertyValue : IDbTable, IHasETag {
        /// <summary>
        /// Because IsNew starts true, setting IsDeleted to true throws until IsNew has been set to
        /// false, so any initializer or mapper has to assign the two in that order.
        /// </summary>
        public PropertyValue() {
            IsNew = true;
            IsChanged = false;
            IsDeleted = false;
        }
        public string PropertyValueId { get; set; }
        public string ItemId { get; set; }
        public string PropertyId { get; set; }
        public string ObservationRoundId { get; set; }
        public string UserId { get; set; }
        public DateTime ObservationDateTime { get; set; }
        [Ignore]
        public Value Value { get; set; }
        public string ETag { get; set; }

        // De IsNew, IsChanged en  IsDeleted properties worden
        // gebruikt bij het 'ophalen' van de wizigingen.
        // De waarde van deze properties wordt in de tabel
        // PropertyValueSyncActions_v2 opgeslagen
        bool _isNew;

        public bool IsNew {
            get { return _isNew; }
            set {
                // Setting IsNew to true on a deleted value throws, while setting it to false is
                // always allowed.
                if (value && IsDeleted) {
                    throw new ApplicationException("IsNew = true (while IsDeleted = true)");
                }

                _isNew = value;
            }
        }

        bool _isChanged;
        public bool IsChanged {
            get {
                return _isChanged;
            }
            set {
                // IsChanged has no guard and can be combined with either of the other flags.
                _isChanged = value;
            }
        }

        bool _isDeleted;
        public bool IsDeleted {
            get {
                return _isDeleted;
            }
            set {
                // Mirror of the IsNew check, so setting IsDeleted to false always succeeds.
                if (value && IsNew) {
                    throw new ApplicationException("IsDeleted = true (while IsNew = true)");
                }

                _isDeleted = value;
            }
        }

        public string OriginalValueJson { get; set; }

        public override string ToString() {
            return string.Format("PropertyValue: '{0}'", PropertyValueId);
        }
    }
}
