/*
 * An ArrayList of ErrorLog records. Its indexer casts each item, and the parameterless Sort orders
 * the records by Date, oldest first, through the nested comparer. Every item must be an ErrorLog,
 * because both paths cast directly.
 */
using System.Collections;

namespace OMRON
{
    /// <summary>
    /// ErrorLog を複数行持つクラス
    /// </summary>
    public class ErrorLogList : ArrayList
    {
        /// <summary>
        /// 日付順に並べる
        /// </summary>
        class myComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return System.DateTime.Compare(((ErrorLog)x).Date, ((ErrorLog)y).Date);
            }
        }

        public ErrorLogList()
            : base()
        {
        }

        /// <summary>
        /// インデックスで項目を取得する
        /// </summary>
        public new ErrorLog this[int index]
        {
            // An explicit cast throws InvalidCastException for a wrong item instead of returning
            // null as the menu and page lists do.
            get { return (ErrorLog)base[index]; }
        }

        /// <summary>
        /// 日付順のソート
        /// </summary>
        public override void Sort()
        {
            // ArrayList.Sort is not stable, so records with equal dates may end up in any relative
            // order.
            base.Sort(new myComparer());
        }
    }
}
