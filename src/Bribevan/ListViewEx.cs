using System.Collections.Generic;
using System.Windows.Forms;

namespace Bribevan
{
    /// <summary>
    /// ListView：点击列头排序；VirtualMode下自己保存行，ItemsAdd可在后台线程调用，
    /// 之后在界面线程上用RefreshVirtualSize显示新的行数。
    /// </summary>
    public class ListViewEx : ListView
    {
        private readonly List<ListViewItem> items = new List<ListViewItem>();
        private int sortColumn = -1;
        private bool sortDescending;

        /// <summary>
        /// 点击列头时按该列排序
        /// </summary>
        public bool ColumnSorted { get; set; }

        public new bool DoubleBuffered
        {
            get => base.DoubleBuffered;
            set => base.DoubleBuffered = value;
        }

        public ListViewItem this[int index]
        {
            get
            {
                lock (items)
                {
                    return items[index];
                }
            }
        }

        public int ItemsCount
        {
            get
            {
                lock (items)
                {
                    return items.Count;
                }
            }
        }

        public void ItemsAdd(ListViewItem item)
        {
            lock (items)
            {
                items.Add(item);
            }
        }

        public void ItemsClear()
        {
            SelectedIndices.Clear();
            lock (items)
            {
                items.Clear();
            }
            VirtualListSize = 0;
        }

        public void RefreshVirtualSize()
        {
            VirtualListSize = ItemsCount;
            Invalidate();
        }

        public void ItemsSelectedAll()
        {
            BeginUpdate();
            for (var i = 0; i < VirtualListSize; i++)
            {
                Items[i].Selected = true;
            }
            EndUpdate();
        }

        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            e.Item = this[e.ItemIndex];
            base.OnRetrieveVirtualItem(e);
        }

        /// <summary>
        /// 两列都是数字时按数值比较，再次点击同一列时倒序
        /// </summary>
        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            if (!ColumnSorted) return;
            sortDescending = e.Column == sortColumn && !sortDescending;
            sortColumn = e.Column;
            lock (items)
            {
                items.Sort((x, y) =>
                {
                    var a = x.SubItems.Count > sortColumn ? x.SubItems[sortColumn].Text : string.Empty;
                    var b = y.SubItems.Count > sortColumn ? y.SubItems[sortColumn].Text : string.Empty;
                    var result = double.TryParse(a, out var da) && double.TryParse(b, out var db) ? da.CompareTo(db) : string.Compare(a, b);
                    return sortDescending ? -result : result;
                });
            }
            SelectedIndices.Clear();
            Invalidate();
        }
    }
}
