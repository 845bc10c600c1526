/*
 * Holds the display and sort settings for one listing column, as built by GameType.AddStatusEntry.
 * Every value is set once in the constructor and is read-only afterwards.
 */
using System;
using System.Windows.Forms;

namespace Q2Browser {
    /**
     *  Contains formatting and serch data for each status field that is shown on the listing.
     */
     public class StatusFormat {
        private String pColumnTitle;
        private String pValueFormat;
        private float pColumnWidthPercent;
        private String pSortData;
        private bool pDefaultSort;
        private SortOrder pOrder;
        private bool pIntSort;

        public String ColumnTitle {
            get { return pColumnTitle; }
        }

        public String ValueFormat {
            get { return pValueFormat; }
        }

        public float ColumnWidthPercent {
            get { return pColumnWidthPercent; }
        }

        public bool SortByNumber {
            get { return pIntSort; }
        }

        public bool SortIsDefault {
            get { return pDefaultSort; }
        }

        public String SortString {
            get { return pSortData; }
        }

        public SortOrder SortOrder {
            get { return pOrder; }
        }
        
        public StatusFormat(string name, string value, string width, SortOrder order, bool intSort, bool defaultSort, String sortData) {
            pColumnTitle = name;
            pValueFormat = value;
            // float.Parse throws on a null or non-numeric width. The result is the width divided
            // by 100.5, so "50" gives about 0.4975 and "100" about 0.995.
            pColumnWidthPercent = float.Parse(width) / 100.5f;
            pOrder = order;
            pIntSort = intSort;
            pSortData = sortData;
            pDefaultSort = defaultSort;
        }
    }
}
