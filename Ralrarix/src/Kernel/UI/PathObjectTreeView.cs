/*
 * Fills a WPF TreeView from paths whose levels are separated by ';', creating missing parent
 * levels on demand. Each item is registered in hashItems under its full path with trailing
 * separators removed. Each item also carries a TreeViewItemTagUnit holding that path and an
 * attached object, which GetCurrentPath and GetCurrentTagObject read back from the selected item.
 * Clear empties the tree and hashItems together, because hashItems decides whether a level is
 * reused or created. DoAddSubDirectory and DoAddRootDirectory add entries only after the input box
 * closes with a true result.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Ralrarix.Kernel.UI
{
    public class PathObjectTreeView
    {
        #region 常量

        /// <summary>
        /// Separates the levels of a path: "a;b;c" is item c under b under a.
        /// </summary>
        public const char SEP_CHAR = ';';
        #endregion

        #region 变量

        private readonly TreeView treeView;
        private char[] seperater = new[] {SEP_CHAR};
        /// <summary>
        /// Maps each normalized full path to its item. When the same path is added twice, the entry
        /// points to the newer item.
        /// </summary>
        private Hashtable<string, TreeViewItem> hashItems = new Hashtable<string, TreeViewItem>();

        #endregion

        #region 构造方法

        public PathObjectTreeView(TreeView treeView)
        {
            this.treeView = treeView;
        }
        #endregion

        #region 方法

        public void Clear()
        {
            treeView.Items.Clear();
            hashItems.Clear();
        }

        public void AddObjects(List<IPathObject> pathObjects)
        {
            foreach (var obj in pathObjects)
            {
                AddObject(obj);
            }
        }

        public void AddObject(string path, object attactObject)
        {
            string fatherPath;
            string name;
            // Empty names, as from "" or ";", are ignored. A path without ';' has an empty father
            // path, so GetFatherTreeNode returns null and the item goes to the root.
            SplitPath(path, out fatherPath, out name);
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            var fatherTreeItem = GetFatherTreeNode(fatherPath, true);
            if (fatherTreeItem != null)
            {
                AddTreeItem(fatherTreeItem.Items, path, name, attactObject);
            }
            else
            {
                AddTreeItem(treeView.Items, path, name, attactObject);
            }
        }

        public void AddObject(IPathObject pathObject)
        {
            if (pathObject == null)
            {
                return;
            }

            var path = pathObject.Path;
            AddObject(path, pathObject);
        }

        public void DoAddSubDirectory()
        {
            var frmInput = new InputBox();
            frmInput.Closed += frmInput_Closed;
            frmInput.Show();
        }

        public void DoAddRootDirectory()
        {
            var frmInput = new InputBox();
            frmInput.Closed += frmInputAddRoot_Closed;
            frmInput.Show();
        }

        /// <summary>
        /// With nothing selected, curPath is null and the new path becomes ";" plus the typed text,
        /// which SplitPath turns into a root item. Otherwise the text is added as a child of the
        /// selected item.
        /// </summary>
        private void frmInput_Closed(object sender, System.EventArgs e)
        {
            var frmInput = (InputBox)sender;
            // DialogResult is a nullable bool, so only an explicit true adds anything.
            if (frmInput.DialogResult != null && frmInput.DialogResult.Value)
            {
                var curPath = GetCurrentPath();
                AddObject(curPath + ";" + frmInput.ResultText, null);
            }
        }

        private void frmInputAddRoot_Closed(object sender, System.EventArgs e)
        {
            var frmInput = (InputBox)sender;
            if (frmInput.DialogResult != null && frmInput.DialogResult.Value)
            {
                var curPath = GetCurrentPath();
                // The typed text itself is the path, so text containing ';' creates nested levels
                // starting from the root.
                AddObject(frmInput.ResultText, null);
            }
        }

        public string GetCurrentPath()
        {
            var curTag = GetCurrentTagUnit();
            if (curTag == null)
            {
                return null;
            }
            return curTag.path;
        }

        public object GetCurrentTagObject()
        {
            var curTag = GetCurrentTagUnit();
            if (curTag == null)
            {
                return null;
            }
            return curTag.tagObject;
        }

        public void SetFocus(string path)
        {
            path = ClearPathEndSperater(path);
            var item = hashItems[path];
        }

        private TreeViewItemTagUnit GetCurrentTagUnit()

        {
            var item = (TreeViewItem)treeView.SelectedItem;
            if (item == null)
            {
                return null;
            }
            // The cast expects every item in the tree to have been created by AddTreeItem.
            return (TreeViewItemTagUnit)item.Tag;
        }

        private TreeViewItem AddTreeItem(ItemCollection fatherItems, string fullPath, string itemName, object attactedObject)
        {
            // Trailing separators are stripped so that "a;b;" and "a;b" share one hashItems key.
            fullPath = ClearPathEndSperater(fullPath);
            itemName = ClearPathEndSperater(itemName);

            var tvItem = new TreeViewItem() { Header = itemName };
            // The item is added even when its path is already registered, giving a second sibling
            // with the same header.
            fatherItems.Add(tvItem);

            hashItems[fullPath] = tvItem;

            tvItem.Tag = new TreeViewItemTagUnit(fullPath, attactedObject);

            return tvItem;
        }

        private string ClearPathEndSperater(string srcPath)
        {
            var path = srcPath;
            // Removes any number of trailing ';', so "a;b;;" becomes "a;b".
            while (path.Length > 0 && path[path.Length - 1] == SEP_CHAR)
            {
                path = path.Substring(0, path.Length - 1);
            }
            return path;
        }

        private TreeViewItem GetFatherTreeNode(string path, bool autoCreate)
        {
            // An empty path means the root, which is signalled by returning null.
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            if (hashItems.ContainsKey(path))
            {
                return hashItems[path];
            }

            if (autoCreate)
            {
                var curItems = treeView.Items;
                // Walks the path one level at a time. Each level's key is built from the non-empty
                // segments joined by ';', and any level missing from hashItems is created under
                // the level above. For "a;b" with nothing registered, "a" is created at the root
                // and "a;b" under it.
                var splitPath = path.Split(seperater);
                var curPath = "";
                for (var iii = 0; iii < splitPath.Length; iii++)
                {
                    var curName = splitPath[iii];
                    if (curName != "")
                    {
                        if (curPath != "")
                        {
                            curPath = curPath + ";" + curName;
                        }
                        else
                        {
                            curPath = curName;
                        }

                        var tempItem = hashItems[curPath];
                        tempItem = tempItem ?? AddTreeItem(curItems, curPath, curName, null);
                        if (tempItem != null)
                        {
                            curItems = tempItem.Items;
                        }
                    }
                }

                // This lookup uses path exactly as given, so it finds the node only when path has
                // no empty segments. For "a;;b" the levels "a" and "a;b" are created, but nothing
                // is found here.
                return hashItems[path];
            }

            return null;
        }
        #endregion

        public static void SplitPath(string srcPath, out string fatherPath, out string name)
        {
            // Splits at the last ';': "a;b;c" gives "a;b" and "c", and "x" gives "" and "x".
            var lastPos = srcPath.LastIndexOf(SEP_CHAR);
            if (lastPos < 0)
            {
                fatherPath = "";
                name = srcPath;
            }
            else
            {
                fatherPath = srcPath.Substring(0, lastPos);
                name = srcPath.Substring(lastPos + 1);
            }

            // A trailing separator leaves an empty name, so the split is repeated on the father
            // path, and "a;b;" gives "a" and "b". The recursion stops at an empty father path, so
            // ";" yields two empty strings.
            if (string.IsNullOrEmpty(name) && (fatherPath != ""))
            {
                SplitPath(fatherPath, out fatherPath, out name);
            }
        }
        /// <summary>
        /// Stored in each item's Tag so a selected item can be mapped back to its full path and
        /// attached object. The attached object is null for directories typed by hand and for
        /// parent levels created automatically.
        /// </summary>
        internal class TreeViewItemTagUnit
        {
            internal object tagObject;
            internal string path = "";

            internal TreeViewItemTagUnit(string path, object tagObject)
            {
                this.path = path;
                this.tagObject = tagObject;
            }
        }
    }

}
