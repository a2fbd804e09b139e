/*
 * An ArrayList of SavingLog records whose indexer casts each item and whose parameterless Sort
 * orders the records by Date, including the time of day, through the nested comparer. Every item
 * must be a SavingLog.
 */
using System.Collections;

namespace OMRON
{
    /// <summary>
    /// SavingLog を複数行持つクラス
    /// </summary>
    public class SavingLogList : ArrayList
    {
        /// <summary>
        /// 日付順に並べる
        /// </summary>
        class myComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return System.DateTime.Compare(((SavingLog)x).Date, ((SavingLog)y).Date);
            }
        }

        public SavingLogList()
            : base()
        {
        }

        /// <summary>
        /// インデックスで項目を取得する
        /// </summary>
        public new SavingLog this[int index]
        {
            // Because SavingLog is a struct, the cast unboxes a copy, so changing the returned
            // value does not change the list's item.
            get { return (SavingLog)base[index]; }
        }

        /// <summary>
        /// 日付順のソート
        /// </summary>
        public override void Sort()
        {
            // The sort is not stable, so records with the same timestamp keep no fixed order.
            base.Sort(new myComparer());
        }
    }
}
