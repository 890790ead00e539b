/*
 * Models a body system as a row of the systems table and as server JSON, with an acronym, a
 * relative image path and a flag for user access. Setters notify only when the value changes.
 * Image turns the relative path into a cached remote image.
 */
using Quatefen.Helpers;
using Newtonsoft.Json;
using SQLite;
using System;
using Xamarin.Forms;

namespace Quatefen.Models
{
    [Table("systems")]
    public class System : BaseModel
    {
        public const String API_BRANCH = "systems";

        String acr, imgRelativeURL;
        bool openToUsers;

        /// <summary>
        /// Unique and NOT NULL, so the table holds at most one system per acronym.
        /// </summary>
        [Column("acr")]
        [NotNull]
        [Unique]
        [JsonProperty("acr")]
        public String Acr
        {
            get => acr;
            set
            {
                if (acr == value) return;
                acr = value;
                RaisePropertyChanged(nameof(Acr));
            }
        }

        [Column("img")]
        [NotNull]
        [JsonProperty("img")]
        public String ImgRelativeURL
        {
            get => imgRelativeURL;
            set
            {
                if (imgRelativeURL == value) return;
                imgRelativeURL = value;
                RaisePropertyChanged(nameof(ImgRelativeURL));
            }
        }

        [Column("open_to_users")]
        [JsonProperty("open_to_users")]
        public bool OpenToUsers
        {
            get => openToUsers;
            set
            {
                if (openToUsers == value) return;
                openToUsers = value;
                RaisePropertyChanged(nameof(OpenToUsers));
            }
        }

        /// <summary>
        /// A new image source is built on every read. Example: the path img/x.png gives
        /// BASE_URL/img/x.png, cached for 30 days.
        /// </summary>
        public UriImageSource Image => new UriImageSource() { Uri = new Uri(WebHelper.BASE_URL + "/" + ImgRelativeURL), CachingEnabled = true, CacheValidity = new TimeSpan(30, 0, 0, 0) };

        public System()
        {
        }

        /// <summary>
        /// Writes acr and imgRelativeURL to the fields directly, so setting those two raises no
        /// change notification.
        /// </summary>
        public System(String _title, String _acr, String _img)
        {
            Title = _title;
            acr = _acr;
            imgRelativeURL = _img;
        }

        public System(int _id, String _title, String _acr, String _img)
        {
            Id = _id;
            Title = _title;
            acr = _acr;
            imgRelativeURL = _img;
        }
    }
}
