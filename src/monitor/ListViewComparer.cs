/*
 * Sorts ListView rows by uint Tag, largest first, as the arguments are swapped.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace monitor
{
	public class ListViewComparer: IComparer
	{
		public int Compare(Object item1,Object item2)
		{
			if(!(item1 is ListViewItem && item2 is ListViewItem))
				return 0;
			ListViewItem lvi1 = (ListViewItem) item2;
			ListViewItem lvi2 = (ListViewItem) item1;
			if((null == lvi1.Tag) || (null == lvi2.Tag))
				return 0;
			int u1 = (int) (uint) lvi1.Tag;
			int u2 = (int) (uint) lvi2.Tag;
			// UInt32.MaxValue reads as -1 and becomes 1, between 0 and a 1 percent tag (3).
			if(0 != u1) u1+=2;
			if(0 != u2) u2+=2;
			return u1-u2;
		}
	}
}
