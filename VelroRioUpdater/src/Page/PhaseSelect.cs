/*
 * Product-selection page. Initialize fills a PhaseSelectPage with categories and products from the
 * server's update list. Ok counts the products still selected, runs the server's pre-update check,
 * and raises NextPage when both pass. A duplicate-click flag blocks re-entry from the moment Ok is
 * accepted, and it is cleared only on the paths that let the user try again.
 */
using System.Windows;
using System.Windows.Controls;
using VelroRio.Control;
using UpdaterResource = VelroRio.Updater.Properties.Resources;

namespace VelroRio.Updater.Page
{
	/// <summary>
	/// Product selection phase
	/// </summary>
	public class PhaseSelect : PhaseData
	{
		/// <summary>
		/// Built at construction, so Begin and GetUiElement can use it before Initialize has run.
		/// </summary>
		PhaseSelectPage m_ui = new PhaseSelectPage();

		//Apply button duplicate click check
		private bool m_checkDuplicateClick = false;

		public override PagePhase GetPhase()
		{
			return PagePhase.Select;
		}

		public override int GetVisibleButton()
		{
			return (int)(PageButtonPosition.Ok | PageButtonPosition.Close);
		}

		public override string GetMessageHead()
		{
			return UpdaterResource.Str_PageMessage_SelectProduct;
		}

#region Virtual Function
		public override bool Initialize()
		{
			this.SetUpdateProductItem();

			return true;
		}

		public override void Begin()
		{
			UpdateLog.WriteLog( true, "DEBUG: Entering PhaseSelect.Begin()", UpdateServerResult.None );
			m_ui.SelectItem();
		}

		public override void End()
		{
			if ( m_ui != null )
			    m_ui.HideWebBrowser();
		}

		public override UIElement GetUiElement()
		{
			return m_ui;
		}

		/// <summary>
		/// Only the Ok button starts the update; the duplicate-click flag stays set after a
		/// successful hand-off to the next page.
		/// </summary>
		public override void OnClickButton( int clickBtnID )
		{
			if( m_checkDuplicateClick == true )
			    return;

			// Close and any other button are ignored here.
			if( clickBtnID != (int)PageButtonPosition.Ok )
			    return;

			// A non-admin user only sees a notice; the flow continues either way.
			if( UpdateCore.GetInstance().GetServer().IsAdmin() == false )
			    TalretecMsgBox.Show( UpdaterResource.Str_Question_AdminUpdate, DialogBoxType.DlgOK );


			// Set before the work below; every early return that lets the user retry clears it
			// again.
			m_checkDuplicateClick = true;
			int selectItemCount = 0;

			// Category rows are skipped. Example: three product rows, one returning true from
			// ApplyExceptionUpdate, give a count of 2, so the update proceeds.
			foreach(object item in m_ui.UpdateProduct.Items)
			{
				if(item.GetType() == typeof(SelectUpdateItem))
				{
					SelectUpdateItem selectUpdateItem = item as SelectUpdateItem;
					if ( selectUpdateItem.ApplyExceptionUpdate() == false )
						selectItemCount++;
				}
			}

			if( selectItemCount == 0 )
			{
				m_checkDuplicateClick = false;
				TalretecMsgBox.Show( UpdaterResource.Str_Question_ZeroSelect, DialogBoxType.DlgOK );
				return;
			}

			UpdateMain updateServer = UpdateCore.GetInstance().GetServer();

			// 미리 업데이트 체크.
			UpdateServerResult result = updateServer.IsPrepareDoUpdate();
			// Any result other than None shows its mapped message and re-enables Ok.
			if( result != UpdateServerResult.None )
			{
				TalretecMsgBox.Show( PageUtil.ErrorCodeToMessage(result) );
				m_checkDuplicateClick = false;

				return;
			}

			RaiseEvent_Ended( this, PageEventArgs.States.NextPage );
		}

#endregion


#region Local Function

		/// <summary>
		/// Acquire Update product registered by the engine, and display the item.
		/// </summary>
		private void SetUpdateProductItem()
		{
			UpdateMain updateServer  = UpdateCore.GetInstance().GetServer();
			System.Collections.ArrayList updateCategory = updateServer.GetUpdateList();

			// Same exact-type rule as the end page: only UpdateItem entries that produced a
			// category row get their products listed.
			foreach ( object item in updateCategory )
			{
				SelectCategoryItem updateCategoryItem = m_ui.AddCategoryItem( item );

				//Category Add~
				if ( updateCategoryItem != null && item.GetType() == typeof(UpdateItem) )
				{
					UpdateItem displayCategory   = item as UpdateItem;
					System.Collections.ArrayList displayProductList = displayCategory.GetProductList();

					//Product Add~
					foreach ( object innerItem in displayProductList )
						m_ui.AddUpdateItem( updateCategoryItem, innerItem );
				}
			}
		}

#endregion

	}
}
