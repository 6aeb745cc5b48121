/*
 * Typed wrapper over CollectionBase for DownLinkData items, adding SortByIndex to reorder them by
 * their INDEX field.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace YourFileLinker.Types
{
	public class DownLinkDataList : CollectionBase
	{
		public DownLinkDataList()
		{
		}

		public int Add(DownLinkData data)
		{
			return List.Add(data);
		}

		public void Remove(DownLinkData data)
		{
			List.Remove(data);
		}

		public DownLinkData this[int index]
		{
			get
			{
				return (DownLinkData)List[index];
			}
		}

		public DownLinkData[] ToArray()
		{
			return (DownLinkData[])InnerList.ToArray(typeof(DownLinkData));
		}

		public void Insert(int index, DownLinkData data)
		{
			List.Insert(index, data);
		}

		public int IndexOf(DownLinkData data)
		{
			return List.IndexOf(data);
		}

		public void SortByIndex()
		{
			// 選択ソート （取得インデックスの昇順に）
			DownLinkDataList selSortList = new DownLinkDataList();
			foreach(DownLinkData data in List )
			{
				selSortList.Add(data);				
			}
			List.Clear();

			// Every item is first moved into a scratch list, then the first smallest INDEX is
			// repeatedly taken back, so INDEX 3,1,2 becomes 1,2,3; cost grows with the square of
			// the count.
			while(0 < selSortList.Count)
			{
				int minIndex = 0;
				int minValue = selSortList[0].INDEX;
				for(int i=1; i < selSortList.Count; i++ )
				{
					// Strict less-than keeps the earliest of equal INDEX values, so items with the
					// same INDEX keep their earlier order.
					if (selSortList[i].INDEX < minValue)
					{
						minIndex = i;
						minValue = selSortList[i].INDEX;
					}
				}
				List.Add(selSortList[minIndex]);
				selSortList.RemoveAt(minIndex);
			}
		}		
	}
}
