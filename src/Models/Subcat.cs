/*
 * Models a subcategory as a row of the subcats table and as server JSON, linked to its system and
 * category by id. Setters raise a notification only on a real change.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace Quatefen.Models
{
    [Table("subcats")]
    public class Subcat : BaseModel
    {
        public const String API_BRANCH = "subcats";

        int cat_id, sys_id;

        [Column("sys_id")]
        [NotNull]
        [JsonProperty("sys_id")]
        public int SystemId
        {
            get => sys_id;
            set
            {
                if (sys_id == value) return;
                sys_id = value;
                RaisePropertyChanged(nameof(SystemId));
            }
        }

        [Column("cat_id")]
        [NotNull]
        [JsonProperty("cat_id")]
        public int CatId
        {
            get => cat_id;
            set
            {
                if (cat_id == value) return;
                cat_id = value;
                RaisePropertyChanged(nameof(CatId));
            }
        }
        public Subcat()
        {
        }

        /// <summary>
        /// Leaves Id at its default. The parameter order puts the category id before the system id.
        /// </summary>
        public Subcat(int _cat_id, int _sys_id, string _title)
        {
            CatId = _cat_id;
            SystemId = _sys_id;
            Title = _title;
        }
        /// <summary>
        /// Same order as above, with the id first.
        /// </summary>
        public Subcat(int _id, int _cat_id,int _sys_id, string _title)
        {
            Id = _id;
            CatId = _cat_id;
            SystemId = _sys_id;
            Title = _title;
        }
    }
}
