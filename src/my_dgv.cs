/*
 * Small WinForms helpers: a status strip that swallows painting errors, a panel with double
 * buffering on, and a BindingList that adds many items with a single change notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace wsprlinux
{
    public class myStatusStrip : StatusStrip
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                base.OnPaint(e);
            }
            catch { }

        }
    }

    class DoubleBufferedPanel : Panel
    {
        public DoubleBufferedPanel()
        {
            DoubleBuffered = true;
        }
    }

    public class kmBindingList<T> : BindingList<T>
    {
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (!supressnotify)
                base.OnListChanged(e);
        }

        bool supressnotify = false;

        /// <summary>
        /// Per-item ListChanged events are held back and one Reset is raised afterwards, so bound
        /// controls refresh once instead of once per item.
        /// </summary>
        public void kmAdd(IEnumerable<T> list)
        {
            supressnotify = true;
            foreach (T aa in list)
            {
                base.Add(aa);
            }
            supressnotify = false;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, 0));
        }
    }
}
