using Newtonsoft.Json;
using SQLite;
using System;

namespace Quatefen.Models
{
    /// <summary>
    /// Stores only the parent system id; the title and id come from BaseModel.
    /// </summary>
    [Table("cats")]
    public class Cat : BaseModel
    {
        public const String API_BRANCH = "cats";

        int sys_id;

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
    }
}
