/*
 * Final page whose caption, body, buttons and optional product list all depend on the state passed
 * to SetMessage. SetMessage must run before Initialize: it stores the state and, only for Complete
 * and NoUpdate, creates the PhaseEndPage that lists products. Initialize then fills that list from
 * the server's update list (Complete) or install list (NoUpdate) and returns Enable to decide
 * whether the page is shown. In other states there is no UI element, so Begin and End do nothing
 * and GetUiElement returns null.
 */
using VelroRio.Control;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using UpdaterResource = VelroRio.Updater.Properties.Resources;

namespace VelroRio.Updater.Page
{
	/// <summary>
	/// Update end phase
	/// </summary>
	internal class PhaseEnd : PhaseData
	{
		/// <summary>
		/// Empty until SetMessage or the setters run, so the getters never return null.
		/// </summary>
		private string m_messageHead                 = "";
		private string m_messageBody                 = "";
		/// <summary>
		/// Holds the enum's default value until SetMessage runs.
		/// </summary>
		private PageEventArgs.States m_state;

		/// <summary>
		/// Returned by Initialize; it defaults to true, so the page is shown unless a caller clears
		/// it.
		/// </summary>
		private bool m_enable = true;

		public bool Enable
		{
			get{
				return m_enable;
			}
			set{
				m_enable = value;
			}
		}

		private PhaseEndPage m_completeNoteUi;


		public override PagePhase GetPhase()
		{
			return PagePhase.End;
		}

		/// <summary>
		/// Acquire the type of the button
		/// </summary>
		public override int GetVisibleButton()
		{
			// NoCompleteFileDownload offers Retry and Close. Complete, NoUpdate and UserCancel
			// offer Close only. Every other state, such as Error or Abort, falls through to Retry
			// and Close as well.
			if ( this.m_state == PageEventArgs.States.NoCompleteFileDownload )
			    return (int)(PageButtonPosition.Retry | PageButtonPosition.Close);
			else if ( this.m_state == PageEventArgs.States.Complete || this.m_state == PageEventArgs.States.NoUpdate || this.m_state == PageEventArgs.States.UserCancel )
			    return (int)PageButtonPosition.Close;

			return (int)(PageButtonPosition.Retry | PageButtonPosition.Close);
		}

		/// <summary>
		/// Acquire the message of the caption
		/// </summary>
		public override string GetMessageHead()
		{
			return m_messageHead;
		}

		/// <summary>
		/// Acquire the message of the body
		/// </summary>
		public override string GetMessageBody()
		{
			return m_messageBody;
		}

		/// <summary>
		/// Initialization of the phase information
		/// </summary>
		/// <returns>
		/// True if display, false if non-display
		/// </returns>
		public override bool Initialize()
		{
			// A page exists only when SetMessage saw Complete or NoUpdate, so other states skip
			// list filling.
			if ( m_completeNoteUi != null )
			{
				if ( m_state == PageEventArgs.States.Complete )
				    SetUpdateEndProductItem();
				else if ( m_state == PageEventArgs.States.NoUpdate )
				    SetNoUpdateEndProductItem();
			}

			// The return value depends only on Enable, not on whether a list was built.
			return this.Enable;
		}

		/// <summary>
		/// Function that is subject to be  executed when displayed
		/// </summary>
		public override void Begin()
		{
			UpdateLog.WriteLog( true, "DEBUG: Entering PhaseEnd.Begin()", UpdateServerResult.None );

			// States without a product page have nothing to select.
			if ( m_completeNoteUi != null )
			    m_completeNoteUi.SelectItem();
		}

		/// <summary>
		/// Function that is subject to be  executed when ended
		/// </summary>
		public override void End()
		{
			// The page's browser is hidden when the phase is left.
			if ( m_completeNoteUi != null )
			    m_completeNoteUi.WebBrowserHide();
		}

		/// <summary>
		/// Acquire the display UI element
		/// </summary>
		public override UIElement GetUiElement()
		{
			return m_completeNoteUi;
		}

#region Local Function

		private void SetUpdateEndProductItem()
		{
			UpdateMain updateServer  = UpdateCore.GetInstance().GetServer();
			ArrayList  updateCategory = updateServer.GetUpdateList();

			// Every entry gets a category row attempt. Product rows are added only when a row came
			// back and the entry's runtime type is exactly UpdateItem; a subclass instance does
			// not match.
			foreach ( object item in updateCategory )
			{
				EndCategoryItem updateCategoryItem = m_completeNoteUi.AddCategoryItem( item );
				if ( updateCategoryItem != null && item.GetType() == typeof(UpdateItem) )
				{
					UpdateItem displayCategory   = item as UpdateItem;
					ArrayList  displayProductList = displayCategory.GetProductList();

					foreach ( object innerItem in displayProductList )
						m_completeNoteUi.AddUpdateItem( updateCategoryItem, innerItem );
				}
			}
		}

		private void SetNoUpdateEndProductItem()
		{
			UpdateMain updateServer    = UpdateCore.GetInstance().GetServer();
			ArrayList  installCategory = updateServer.GetInstallList();

			// A null install list leaves the page with no rows.
			if ( installCategory != null )
			{
				foreach ( object item in installCategory )
				{
					EndCategoryItem updateCategoryItem = m_completeNoteUi.AddCategoryItem( item );

					// The direct cast requires every install-list entry to be an InstallItem; any
					// other type throws InvalidCastException.
					InstallItem displayCategory   = (InstallItem)item;
					ArrayList   displayProductList = displayCategory.GetProductList();

					foreach ( object innerItem in displayProductList )
						m_completeNoteUi.AddUpdateItem( updateCategoryItem, innerItem );
				}
			}
		}
#endregion

		/// <summary>
		/// Set the message
		/// </summary>
		/// <param name="e">
		/// PageEventArgs
		/// </param>
		public void SetMessage( PageEventArgs e )
		{
			// A state with no case here, such as NextPage, keeps the previous messages and page
			// but still replaces m_state below.
			switch ( e.State )
			{
				case PageEventArgs.States.Complete:
					m_messageHead = UpdaterResource.Str_PageMessage_Complete;
					m_messageBody = "";
					// A new page is created on every call, so a second Complete or NoUpdate call
					// discards earlier rows.
					m_completeNoteUi = new PhaseEndPage();
					break;

				case PageEventArgs.States.Error:
					m_messageHead = UpdaterResource.Str_PageMessage_Error;
					m_messageBody = e.Message;
					break;

				case PageEventArgs.States.Abort:
					m_messageHead = UpdaterResource.Str_UpdateCancel;
					m_messageBody = e.Message;
					break;

				case PageEventArgs.States.Download:
					m_messageHead = UpdaterResource.Str_PageMessage_Download;
					m_messageBody = e.Message;
					break;

				case PageEventArgs.States.UserCancel:
					m_messageHead = UpdaterResource.Str_UpdateCancel;
					m_messageBody = e.Message;
					break;

				case PageEventArgs.States.SelfUpdate:
					m_messageHead = UpdaterResource.Str_PageMessage_SelfUpdateCancel;
					m_messageBody = e.Message;
					break;

				case PageEventArgs.States.NoUpdate:
					m_messageHead = UpdaterResource.Str_PageMessage_NoUpdate;
					m_messageBody = "";
					m_completeNoteUi = new PhaseEndPage();
					break;

				case PageEventArgs.States.Delay:
					m_messageHead = UpdaterResource.Str_PageMessage_Delay;
					m_messageBody = "";
					break;

				case PageEventArgs.States.NoCompleteFileDownload:
					m_messageHead = UpdaterResource.Str_PageMessage_Error;
					m_messageBody = e.Message;
					break;

				case PageEventArgs.States.ProductAuth:
					m_messageHead = UpdaterResource.Str_PageMessage_ProductAuthCancel;
					m_messageBody = "";
					break;
			}
			// Assigned after the switch so that GetVisibleButton and Initialize see the latest
			// state, including states with no case above.
			this.m_state = e.State;
		}

		/// <summary>
		/// Set message of the caption
		/// </summary>
		public void SetMessageHead(string messageHead)
		{
			this.m_messageHead = messageHead;
		}

		/// <summary>
		/// Set message of the body
		/// </summary>
		public void SetMessageBody(string messageBody)
		{
			this.m_messageBody = messageBody;
		}

		public PageEventArgs.States GetPhaseStates()
		{
			return m_state;
		}

	}
}
