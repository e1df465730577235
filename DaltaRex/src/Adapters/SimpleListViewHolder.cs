/*
 * Caches a row's single TextView in its Tag for reuse.
 */
using System;
using Android.Runtime;
using Android.Widget;

namespace DaltaRex.Adapters
{
    public class SimpleListViewHolder : Java.Lang.Object
    {
        public TextView Text1 { get; set; }
    }
}
