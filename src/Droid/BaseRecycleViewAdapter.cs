/*
 * Base for recycler adapters: subclasses call OnClick or OnLongClick with the row position, and
 * listeners get it through ItemClick or ItemLongClick.
 */
using System;
using Android.Support.V7.Widget;

namespace syreFen.Droid
{
    public abstract class BaseRecycleViewAdapter : RecyclerView.Adapter
    {
        public event EventHandler<RecyclerClickEventArgs> ItemClick;
        public event EventHandler<RecyclerClickEventArgs> ItemLongClick;

        protected void OnClick(RecyclerClickEventArgs args) => ItemClick?.Invoke(this, args);

        protected void OnLongClick(RecyclerClickEventArgs args) => ItemLongClick?.Invoke(this, args);
    }

    public class RecyclerClickEventArgs : EventArgs
    {
        public int Position { get; set; }
    }
}
