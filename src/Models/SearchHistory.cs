using Quatefen;
using Quatefen.Models;
using System;

namespace Quatefen.Models
{
    /// <summary>
    /// Holds whole System, Cat and Subcat objects with no column attributes. SQLite-net may not
    /// store these reference-type members as columns, so they may not round-trip through the table.
    /// </summary>
    public class SearchHistory:BaseModel
    {
        System system;
        Cat cat;
        Subcat subcat;
        DateTime dateTime;
        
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
        public DateTime DateTime
        {
            get => dateTime;
            // The setter is private, so the timestamp is fixed when the object is created.
            private set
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
