/*
 * Describes one supported game: its master server host and port, a context menu of launch entries,
 * and the columns shown in the server listing. Callers set the master with SetMaster and fill the
 * menu and columns through AddMenuEntry and AddStatusEntry. Until SetMaster is called, MasterHost
 * reads null and MasterPort reads 0. Menu popups and clicks are passed to handlers on the parent
 * form.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Q2Browser {
    /**
     *  Defines a particular game, from name to formatting.
     *  
     *  This class is used to create menu entries for the different names
     * of games that Q2Browser supports.
     */
     public class GameType {
        private frmMain frmParent;
        private string GameName;
        private string MasterServerHost;
        private int MasterServerPort;
        private ContextMenu Menu = new ContextMenu();
        /// <summary>
        /// Kept in step with Menu.MenuItems, so command line i belongs to menu item i.
        /// </summary>
        private ArrayList pCommandLines = new ArrayList();
        private ArrayList StatusFields = new ArrayList();

        public int MasterPort {
            get { return MasterServerPort; }
        }

        public String MasterHost {
            get { return MasterServerHost; }
        }

        public string Name {
            get { return GameName; }
        }

        public ArrayList CommandLines {
            get { return pCommandLines; }
        }

        public ArrayList Columns {
            get { return StatusFields; }
        }

        public ContextMenu ContextMenu {
            get { return Menu; }
        }

        public GameType(string name, frmMain parent) {
            GameName = name;
            frmParent = parent;
            // The parent form handles the popup, and every game's menu uses the same handler.
            Menu.Popup += new System.EventHandler(frmParent.MenuPopup);
        }

        public void SetMaster(string ip, string port) {
            if (ip == null) throw new ArgumentNullException("Host");
            if (port == null) throw new ArgumentNullException("Port");
            MasterServerHost = ip;
            // int.Parse throws on text that is not a number or is out of int range. The host is
            // stored first, so a failed parse leaves the new host with the old port.
            MasterServerPort = int.Parse(port);
        }

        public override string ToString() {
            return GameName;
        }

        public void AddMenuEntry(string Name, string CmdLine) {
            if (Name == null) throw new ArgumentNullException("Name");
            if (CmdLine == null) throw new ArgumentNullException("CommandLine");
            // Every item shares the parent's MenuClick handler.
            MenuItem menu = new MenuItem(Name, new System.EventHandler(frmParent.MenuClick));
            Menu.MenuItems.Add(menu);
            // Added right after its menu item so the two lists keep the same index.
            pCommandLines.Add(CmdLine);
        }

        public void AddStatusEntry(string Name, string Value, string Width, string sortData, string sortOrder, string sortType, string defaultSort) {
            if (Name == null) throw new ArgumentNullException("Name");
            if (Value == null) throw new ArgumentNullException("Value");
            if (Width == null) throw new ArgumentNullException("Width");
            SortOrder order;
            // Matching is case-sensitive. Null or any other text, such as "ascending", gives
            // SortOrder.None.
            switch(sortOrder) {
                case "Ascending" : order = SortOrder.Ascending; break;
                case "Descending" : order = SortOrder.Descending; break;
                default : order = SortOrder.None; break;
            }
            bool defSort = false;
            // Any non-null value, even "false", marks this column as the default sort.
            if (defaultSort != null) defSort = true;
            bool intSort = false;
            if (sortType != null) {
                switch (sortType) {
                    // Only the exact text "int" turns on numeric sorting.
                    case "int": intSort = true; break;
                }
            }
            // sortData may be null. Width is parsed by the StatusFormat constructor, which can
            // still throw.
            StatusFields.Add(new StatusFormat(Name, Value, Width, order, intSort, defSort, sortData));
        }
    }
}
