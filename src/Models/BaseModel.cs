/*
 * Base entity with an integer id and a title, mapped to SQLite columns and JSON properties. Each
 * setter returns early when the new value equals the stored one, so PropertyChanged fires only on
 * a real change.
 */
using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Quatefen.Models
{
    public class BaseModel : INotifyPropertyChanged
    {
        private int id;
        [Column("id"), PrimaryKey, Unique, NotNull, JsonProperty("id")]
        public int Id
        {
            get => id;
            set
            {
                if (id == value)
                    return;

                id = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Json.NET calls this by naming convention, so an Id of 0 or below, such as an unsaved
        /// record's, is left out of the JSON.
        /// </summary>
        public bool ShouldSerializeId()
        {
            return Id > 0;
        }

        private string title;
        [Column("title"), NotNull, JsonProperty("title")]
        public string Title
        {
            get => title;
            set
            {
                if (title == value)
                    return;

                title = value;
                RaisePropertyChanged();
            }
        }

        public BaseModel() { }

        public override string ToString()
        {
            // A null title becomes an empty string.
            return Title ?? "";
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills prop with the caller's name, so the Title setter raises "Title".
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
        #endregion
    }
}
