/*
 * Holds decoded SavingTimeLog records in an ArrayList and adds a typed read-only indexer and a
 * sort by record date. The records are stored boxed, so the indexer and the comparer unbox each
 * element; anything else that was added fails with an invalid cast. Dispose frees nothing itself:
 * it runs the overridable Dispose(bool) hook and suppresses finalization.
 */
using System.Collections;

namespace OMRON
{
    /// <summary>
    /// 省エネアドバイス対応済計測時間帯集計レコードを複数行持つクラス
    /// </summary>
    public class SavingTimeLogList : ArrayList , System.IDisposable 
    {
        #region === 制御用変数 & クラスの宣言 ===
        #region Comparerクラス
        class myComparer : IComparer
        {
            #region IComparer メンバ
            /// <summary>
            /// Compares by Date only, including any time of day read into it; ArrayList.Sort is not
            /// stable, so records with equal dates may change their relative order.
            /// </summary>
            public virtual int Compare(object x, object y)
            {
                SavingTimeLog p1 = (SavingTimeLog)x;
                SavingTimeLog p2 = (SavingTimeLog)y;
                return System.DateTime.Compare(p1.Date, p2.Date);
            }
            #endregion

        }
        #endregion


        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SavingTimeLogList()
            : base()
        {
        }


        #region === プロパティ ===

        /// <summary>
        /// インデックスで項目を取得するプロパティ
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public SavingTimeLog this[int index]
        {
            get
            {
                // Valid indexes run from 0 to Count - 1; any other index throws rather than
                // returning an empty record.
                if ((index >=0) && (this.Count > index))
                {
                    return (SavingTimeLog)base[index];
                }
                throw new System.ArgumentOutOfRangeException("Items[index]");
            }
        }

        #endregion


        /// <summary>
        /// ソート
        /// </summary>
        public override void Sort()
        {
            // Sorts in ascending Date order through myComparer, in place of the default comparison
            // of the elements.
            base.Sort(new myComparer());
        }

        #region IDisposable メンバ

        /// <summary>
        /// オブジェクが占有している リソースを解放
        /// </summary>
        /// <param name="disposing">
        /// [IN]
        /// リソースの解放を実行する場合はtrue
        /// </param>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
        }

        /// <summary>
        /// オブジェクトが占有しているリソースを解放配置パターンを実装します。
        /// </summary>
        /// <remarks>
        /// アンマネージリソースを明示的に解放するために使用します。
        /// </remarks>
        public void Dispose()
        {
            // An override of Dispose(bool) receives true here; the base version does nothing.
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion

    }
}
