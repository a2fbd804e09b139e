/*
 * Builds the main menu page in two variants, the user menu and the maintenance menu, by filling
 * the inherited MenuInfos list with labelled target screen numbers. Show picks the item set from
 * the screen number. The Prev and Next handlers either close or reset the active device link,
 * return to connection selection, or notify -1. A single VersionForm is created in the
 * constructor, reused for each version request, refreshed by UpdateDisplay while visible, and
 * released in Dispose. Members that read Kpcm2 need Data to be a Kpcm2Data, because the as-cast
 * yields null otherwise.
 */
using System.Collections;
using System.Windows.Forms;

using ExCtrls;

namespace OMRON
{
	/// <summary>
    /// メインメニュー画面
	/// </summary>
	public class MainMenuPage : MenuPage
	{
		#region Member variables

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// バージョン情報画面
        /// </summary>
        private VersionForm m_Ver;

		#endregion

		#region Constructor and destructor

		/// <summary>
		/// 指定されたモードの MainMenuPage クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="mode">画面モード</param>
		public MainMenuPage( EMode mode )
		{
			// If InitializeComponent or the VersionForm constructor throws, the partly built page
			// is disposed and the exception is rethrown, so no half-built page reaches the caller.
			try
			{
				// 初期化
				InitializeComponent();

				// メインメニュー画面の作成
                m_Ver = new VersionForm( mode );
			}
			catch
			{
				// 破棄
				this.Dispose( true );
				throw;
			}

		}

		/// <summary>
		/// 使用されているすべてのリソースをクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
				// m_Ver is still null when the constructor failed before creating it, so this
				// check keeps the cleanup path from throwing a second exception.
				if( m_Ver != null )
				{
					m_Ver.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// MainMenuPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
			this.Name = "MainMenuPage";
			this.ResumeLayout( false );
		}
		#endregion

		#region Properties

		/// <summary>
		/// D2 デバイス情報を取得します。
		/// </summary>
		private Kpcm2Data Kpcm2
		{
			// Returns null when Data holds another type, and PrevBtnText, PrevBtnClick and
			// OnMenuClick all dereference the result without checking.
			get { return Data as Kpcm2Data; }
		}
		#endregion

		#region Methods

		/// <summary>
		/// 表示可否を取得します。
		/// </summary>
		/// <param name="no">画面No.</param>
		/// <returns>
		/// TRUE:表示可能
		/// FALSE:表示不可
		/// </returns>
		public override bool IsDisplay( int no )
		{
			// This is an inclusive numeric range, so any EDispNo value whose number lies between
			// UserMenu and MainteMenu is also accepted. The order of the enum matters here.
			if( no >= ( int )EDispNo.UserMenu && no <= ( int )EDispNo.MainteMenu )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 指定した番号の画面を表示します。
		/// </summary>
		/// <param name="no">表示する画面No.</param>
		public override void Show( int no )
		{
			// The list is rebuilt from scratch on each call, so calling Show again, as
			// UpdateDisplay does, reloads the resource strings without duplicating items. A number
			// matching neither menu leaves the list empty and the explanation label unchanged.
			MenuInfos.Clear();

			if( no == ( int )EDispNo.UserMenu )
			{
				// ユーザメニュー一覧
				MenuInfos.Add( new MenuInfo( ResMng.Resource.GetString( "USR_MainMenu_Item1" ), ( int )EDispNo.DataSave, ResMng.Resource.GetString( "USR_MainMenu_ItemComent1" ) ) );
				// User items carry a third argument, a description string, which the maintenance
				// items omit. SettingMenu and VersionInfo are targets in both menus.
				MenuInfos.Add( new MenuInfo( ResMng.Resource.GetString( "USR_MainMenu_Item2" ), ( int )EDispNo.SettingMenu, ResMng.Resource.GetString( "USR_MainMenu_ItemComent2" ) ) );
				MenuInfos.Add( new MenuInfo( ResMng.Resource.GetString( "USR_MainMenu_Item3" ), ( int )EDispNo.VersionInfo, ResMng.Resource.GetString( "USR_MainMenu_ItemComent3" ) ) );
				MenuInfos.Add( new MenuInfo( ResMng.Resource.GetString( "USR_MainMenu_Item4" ), ( int )EDispNo.ChangeImageBack, ResMng.Resource.GetString( "USR_MainMenu_ItemComent4" ) ) );
                lblExplanation.Text = ResMng.Resource.GetString( "USR_MenuExplanation" );

			}
            else if( no == (int)EDispNo.MainteMenu )
			{
				// メンテナンスメニュー一覧
				MenuInfos.Add( new MenuInfo( ResMng.Resource.GetString( "MNT_MainMenu_Item1" ), ( int )EDispNo.BackupSelect ) );
				MenuInfos.Add( new MenuInfo( ResMng.Resource.GetString( "MNT_MainMenu_Item2" ), ( int )EDispNo.RestoreSelect ) );
				MenuInfos.Add( new MenuInfo( ResMng.Resource.GetString( "MNT_MainMenu_Item3" ), ( int )EDispNo.SettingMenu ) );
				MenuInfos.Add( new MenuInfo( ResMng.Resource.GetString( "MNT_MainMenu_Item4" ), ( int )EDispNo.UpdateSelect ) );
				MenuInfos.Add( new MenuInfo( ResMng.Resource.GetString( "MNT_MainMenu_Item5" ), ( int )EDispNo.InitializeSelect ) );
				MenuInfos.Add( new MenuInfo( ResMng.Resource.GetString( "MNT_MainMenu_Item6" ), ( int )EDispNo.VersionInfo ) );
                lblExplanation.Text = ResMng.Resource.GetString( "MNT_MenuExplanation" );
			}

			// Called only after MenuInfos and the explanation label are filled, so the base sees
			// the finished item set.
			base.Show( no );
		}

		/// <summary>
		/// タイトルテキストを取得します。
		/// </summary>
		public override string TitleText
		{
			get { return "";}
		}

		/// <summary>
		/// 前へボタンのテキストを取得します。
		/// </summary>
		public override string PrevBtnText
		{
			get
			{
				string sRet = null;
				// Returns null for any screen number other than the two menus. Otherwise the label
				// depends on whether a device link is currently open.
				if( DispNo == ( int )EDispNo.UserMenu ||
					DispNo == ( int )EDispNo.MainteMenu )
				{
					if( this.Kpcm2.IsConnect )
					{
						sRet = ResMng.Resource.GetString( "CMN_MainMenu_BtnPrev2" );
					}
					else
					{
						sRet = ResMng.Resource.GetString( "CMN_MainMenu_BtnPrev1" );
					}
				}
				return sRet;
			}
		}

		/// <summary>
		/// 次へボタンのテキストを取得します。
		/// </summary>
		public override string NextBtnText
		{
			get
			{
				string sRet = null;
				if ( DispNo == ( int )EDispNo.UserMenu ||
					 DispNo == ( int )EDispNo.MainteMenu )
				{
					sRet = ResMng.Resource.GetString( "CMN_MainMenu_BtnNext" );
				}
				return sRet;
			}
		}

		/// <summary>
		/// 前へボタンクリックイベント
		/// </summary>
		public override void PrevBtnClick()
		{
			// While connected, Prev ends the session instead of navigating: the user menu closes
			// the M2 or D2 link, while the maintenance menu closes M2 but sends a software reset
			// to D2. In both connected cases the whole form is disabled. While disconnected, Prev
			// returns to connection selection.
			switch( DispNo )
			{
				case ( int )EDispNo.UserMenu:
				{
					// ユーザメニュー

					// 接続中かどうか
					if( this.Kpcm2.IsConnect )
					{
						// M2通信
						if( this.Kpcm2.SelectUnit == EUnitType.M2 )
						{
							this.Kpcm2.ComM2.Close();
						}
						// D2通信
						else
						{
							this.Kpcm2.ComD2.Close();
						}

                        // 画面を無効にする
						this.FindForm().Enabled = false;
					}
					else
					{
						// 未接続の場合は接続種類選択画面
						OnNotify( this, ENotifyType.DisplayChange, EDispNo.ConnectSelect );
					}
					break;
				}
				case ( int )EDispNo.MainteMenu:
				{
					// メンテナンスメニュー

					// 接続中かどうか
					if( this.Kpcm2.IsConnect )
					{
						// M2通信
						if( this.Kpcm2.SelectUnit == EUnitType.M2 )
						{
							this.Kpcm2.ComM2.Close();
						}
						// D2通信
						else
						{
							// 再起動
							this.Kpcm2.ComD2.SendSWReset();
						}

						// 画面を無効にする
						this.FindForm().Enabled = false;
					}
					else
					{
						// 未接続の場合は接続種類選択画面
						OnNotify( this, ENotifyType.DisplayChange, EDispNo.ConnectSelect );
					}
					break;
				}
			}
		}

		/// <summary>
		/// 次へボタンクリックイベント
		/// </summary>
		public override void NextBtnClick()
		{
			// Both menus notify a display change to -1 instead of a real screen number.
			switch( DispNo )
			{
				case ( int )EDispNo.UserMenu:
				case ( int )EDispNo.MainteMenu:
				{
					//アプリケーションの終了
					OnNotify( this, ENotifyType.DisplayChange, -1 );
					break;
				}
			}
		}

		/// <summary>
		/// 表示更新処理
		/// </summary>
		public override void UpdateDisplay()
		{
            // バージョン画面の更新
            if( m_Ver.Visible )
            {
                // The version dialog is refreshed only while it is shown. The Show call below then
                // rebuilds the menu for the current DispNo.
                m_Ver.UpdateDisplay();
            }

            Show( DispNo );
		}

        /// <summary>
        /// クリックイベント
        /// </summary>
        /// <param name="nIndex">項目番号</param>
        public override void OnMenuClick(int nIndex)
        {
            // nIndex indexes MenuInfos as built by the last Show. Version entries are handled
            // here, and every other entry goes to the base.
            if (MenuInfos[nIndex].DispNo == (int)EDispNo.VersionInfo)
            {
                // Version requests go out only over an open port of the selected unit: one request
                // for M2 and three for D2. The dialog is then given the current data and shown
                // modally in either case, even when no request was sent.
                if (Kpcm2.SelectUnit == EUnitType.M2)
                {
                    // M2通信
                    if (Kpcm2.ComM2.IsOpen)
                    {
                        // バージョン取得要求
                        Kpcm2.ComM2.SendGetVersion();
                    }
                }
                else if (Kpcm2.ComD2.IsOpen)
                {
                    // D2通信
                    Kpcm2.ComD2.SendGetVersion();
                    Kpcm2.ComD2.SendGetVersionOs();
                    Kpcm2.ComD2.SendGetVersionGui();
                }

                // Dataの入れ替え
                m_Ver.Data = Data as Kpcm2Data;

                // バージョン画面表示
                m_Ver.ShowDialog(this);
            }
            else
            {
                base.OnMenuClick(nIndex);
            }
        }
		#endregion

	}

}
