/*
 * An ArrayList of PowerLog records whose indexer casts each item and whose parameterless Sort
 * orders the records by Date, oldest first, through the nested comparer. Every item must be a
 * PowerLog.
 */
using System.Collections;

namespace OMRON
{
    /// <summary>
    /// PowerLog を複数行持つクラス
    /// </summary>
    public class PowerLogList : ArrayList
    {
        /// <summary>
        /// 日付順に並べる
        /// </summary>
        class myComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return System.DateTime.Compare(((PowerLog)x).Date, ((PowerLog)y).Date);
            }
        }

        public PowerLogList()
            : base()
        {
        }

        /// <summary>
        /// インデックスで項目を取得する
        /// </summary>
        public new PowerLog this[int index]
        {
            // Because PowerLog is a struct, this cast unboxes a copy. Setting Date or Generation
            // on the returned value leaves the stored item unchanged.
            get { return (PowerLog)base[index]; }
        }

        /// <summary>
        /// 日付順のソート
        /// </summary>
        public override void Sort()
        {
            // The sort is not stable, so records with equal dates keep no fixed relative order.
            base.Sort(new myComparer());
        }
    }
}
