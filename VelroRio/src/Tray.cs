/*
 * Wraps a Windows Forms NotifyIcon as a tray icon with a context menu and balloon tips, and turns
 * user actions into two events. A non-right click on the icon, a click on the balloon and the
 * update menu item all raise CommandClick, while the exit item raises CommandExit. The icon starts
 * hidden; OnNotify shows it and, for Update or Abort, sets the balloon text from resources and
 * displays it.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using VelroRio.Properties;

using VelroRio;

namespace VelroRio
{
	/// <summary>
	/// Class Tray
	/// </summary>
	class Tray
	{
		#region - DEFINED TYPE -
		/// <summary>
		/// Picks the resource message that OnNotify puts in the balloon; None only makes the icon
		/// visible and shows no balloon.
		/// </summary>
		public enum BALLOON_TYPE
		{
			None,
			Update,
			Abort,
		}
		#endregion

		#region - EVENT -
		public delegate void Event_CommandClick();
		public delegate void Event_CommandExit();
		#endregion
	
		// const
		private readonly int BALLOON_TIMEOUT = 5000;
		// event handler
		public event Event_CommandClick CommandClick;
		public event Event_CommandExit CommandExit;
		// properties
		private NotifyIcon notifyIcon = new NotifyIcon();
		private ContextMenu menu = null;

		public Tray()
		{
			menu = new ContextMenu();
			// Items are inserted at explicit indexes 0, 1 and 2, so the menu reads update,
			// separator, exit from top to bottom.
			this.menu.MenuItems.Add(	0, 
										new MenuItem(Resources.ContextMenu_Update, new EventHandler(Update_Click))
									);

			// In Windows Forms a menu caption of "-" is drawn as a separator line, not as a
			// clickable item.
			this.menu.MenuItems.Add(	1,
										new MenuItem("-")
									);

			this.menu.MenuItems.Add(	2,
										new MenuItem(Resources.ContextMenu_Exit, new EventHandler(Exit_Click))
									);
			notifyIcon.Icon = Resources.TrayIcon;
			notifyIcon.BalloonTipTitle = Resources.BalloonTitle;
			notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
			// Stays hidden until Visible(true) or OnNotify is called.
			notifyIcon.Visible = false;
			notifyIcon.ContextMenu = this.menu;

			notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(notifyIcon_MouseClick);
			notifyIcon.BalloonTipClicked += new EventHandler(notifyIcon_BalloonTipClicked);
		}

		#region - EVENT FUNCTION -		
		/// <summary>
		/// FN : notifyIcon_MouseClick
		/// </summary>
		private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
		{
			// Right clicks are left to the context menu, so only other buttons raise CommandClick.
			if (e.Button == MouseButtons.Right)
				return;

			// The event is null while nobody has subscribed, so this check keeps the click from
			// invoking a null delegate.
			if (CommandClick != null)
				CommandClick();
		}

		/// <summary>
		/// FN : notifyIcon_BalloonTipClicked
		/// </summary>
		private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
		{
			if (CommandClick != null)
				CommandClick();
		}
		#endregion

        #region - CONTEXTMENU EVENT -
        /// <summary>
        /// FN : Update_Click
        /// Context Menu Update Event Function
        /// </summary>
        protected void Update_Click(object sender, EventArgs e)
		{
			if (CommandClick != null)
				CommandClick();
		}

        /// <summary>
        /// Fn : FN Exit_Click
        /// </summary>
		protected void Exit_Click(object sender, EventArgs e)
		{
			if (CommandExit != null)
				CommandExit();
		}
        #endregion

        #region - FUNCTION -
        /// <summary>
        /// FN : IsVisible
        /// </summary>
        public bool IsVisible()
		{
            return notifyIcon.Visible;
        }
        /// <summary>
        /// FN : Visible
        /// </summary>
		public void Visible(bool visible)
		{
			notifyIcon.Visible = visible;
		}
        /// <summary>
        /// FN : OnNotify
        /// </summary>
		public void OnNotify(BALLOON_TYPE type)
		{
			// The icon is made visible before the switch, so even None leaves it shown in the
			// tray.
			notifyIcon.Visible = true;

            switch (type)
            {
                case BALLOON_TYPE.None:
                    return;
                case BALLOON_TYPE.Update:
                    notifyIcon.BalloonTipText = Resources.BalloonMessage_Update;
                    break;
                case BALLOON_TYPE.Abort:
                    notifyIcon.BalloonTipText = Resources.BalloonMessage_Abort;
                    break;
            }
			
			// Uses the 5000 ms timeout and the title and info icon set in the constructor.
			notifyIcon.ShowBalloonTip(BALLOON_TIMEOUT);
		}
		#endregion
	}
}
