using Quatefen;
using Quatefen.Models;
using Newtonsoft.Json;
using SQLite;
using System;

namespace Quatefen.Models
{
    /// <summary>
    /// Holds whole System, Cat and Subcat objects; SQLite-net can't store them as columns, so each
    /// is kept as its JSON text in a column of its own.
    /// </summary>
    public class SearchHistory:BaseModel
    {
        System system;
        Cat cat;
        Subcat subcat;
        DateTime dateTime;
        
        [Ignore]
        public System System
        {
            get => system;
            set
            {
                if (system == value) return;
                system = value;
                RaisePropertyChanged(nameof(System));
            }
        }

        [Ignore]
        public Cat Cat
        {
            get => cat;
            set
            {
                if (cat == value) return;
                cat = value;
                RaisePropertyChanged(nameof(Cat));
            }
        }
        [Ignore]
        public Subcat Subcat
        {
            get => subcat;
            set
            {
                if (subcat == value) return;
                subcat = value;
                RaisePropertyChanged(nameof(Subcat));
            }
        }
        [Column("system")]
        public string SystemJson { get => JsonConvert.SerializeObject(System); set => System = JsonConvert.DeserializeObject<System>(value); }
        [Column("cat")]
        public string CatJson { get => JsonConvert.SerializeObject(Cat); set => Cat = JsonConvert.DeserializeObject<Cat>(value); }
        [Column("subcat")]
        public string SubcatJson { get => JsonConvert.SerializeObject(Subcat); set => Subcat = JsonConvert.DeserializeObject<Subcat>(value); }

        public DateTime DateTime
        {
            get => dateTime;
            // Public so that SQLite-net stores the timestamp and reads it back.
            set
            {
                if (dateTime == value) return;
                dateTime = value;
                RaisePropertyChanged(nameof(DateTime));
            }
        }

        public SearchHistory()
        {
            // Stamped with local time at construction. Search history is sorted by this value,
            // newest first.
            DateTime = DateTime.Now;
        }
    }
}
