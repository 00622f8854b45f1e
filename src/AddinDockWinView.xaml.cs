/*
 * Shows a WPF search view inside an ArcMap dockable window. AddinImpl wraps a new AddinDockWinView
 * in an ElementHost when ArcMap asks for the window's child handle. The constructor does four
 * things before building the XAML: it makes unresolved assemblies load from the add-in's own
 * directory, turns unhandled dispatcher exceptions into message boxes, and subscribes to MvvmLight
 * messages that show a message box or move keyboard focus.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.esriSystem;
using GalaSoft.MvvmLight.Messaging;
using RUIANSearchAddin;
using RUIANSearchAddin.Helpers;
using RUIANSearchAddin.Messages;

namespace RUIANSearchAddin
{
	public partial class AddinDockWinView: UserControl
	{
		/// <summary>
		/// Adresář pro nahrání závislostí
		/// </summary>
		private string _assembliesDirectory;


		/// <summary>
		/// Třída, která definuje "obsah" dockovatelného okna (viz. ArcGIS Desktop SDK Help)
		/// </summary>
		public class AddinImpl: DockableWindow
		{
			/// <summary>
			/// Bridges the WPF view into the Windows Forms handle that ArcMap expects, and is
			/// disposed together with the dockable window.
			/// </summary>
			private System.Windows.Forms.Integration.ElementHost m_windowUI;

			public AddinImpl()
			{
			}


			protected override IntPtr OnCreateChild()
			{
				m_windowUI = new System.Windows.Forms.Integration.ElementHost();
				m_windowUI.Child = new AddinDockWinView();

				// Each call builds a fresh view and replaces the stored host; the returned handle
				// becomes the dockable window's child.
				return m_windowUI.Handle;
			}


			protected override void Dispose(bool disposing)
			{
				// Stays null if OnCreateChild was never called, so disposal must tolerate that.
				if (m_windowUI != null)
					m_windowUI.Dispose();

				base.Dispose(disposing);
			}
		}


		public AddinDockWinView()
		{
			try
			{
				// předání návratu assemblies tak, aby je šlo najít
				AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolveEventHandler;
				// řízené ošetření vyjímky
				Dispatcher.UnhandledException += OnDispatcherUnhandledException;

				// přihlášení k odběru zpráv
				Messenger.Default.Register<UserMessage>(this, UserMessageReceived);
				// Both subscriptions go to the default messenger with this view as the recipient,
				// so senders reach it through Messenger.Default.
				Messenger.Default.Register<FocusMessage>(this, FocusMessageReceived);

				// adresář, ze kterého byla načtena tato knihovna
				_assembliesDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

				// The wait cursor covers only InitializeComponent; if that throws, the catch shows
				// the error and the cursor is not reset here.
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

				InitializeComponent();

				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Chyba", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		// Assemblies, které se nepodaří najít standardně, se hledají v adresáři doplňku.
		private Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
		{
			return AssemblyResolver.FindAssembliesInDirectory(args.Name, _assembliesDirectory);
		}

		private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
			// The inner exception is appended; when there is none it formats as empty text.
			string message = string.Format("Došlo k nepředpokládané chybě: {0}\n{1}", e.Exception.Message, e.Exception.InnerException);
			MessageBox.Show(message, "Chyba", MessageBoxButton.OK, MessageBoxImage.Error);
			// Marking the exception handled keeps it from ending the dispatcher loop that runs
			// inside ArcMap.
			e.Handled = true;
		}

		private void UserMessageReceived(UserMessage msg)
		{
			// zobrazení kompletní zprávy
			if (msg.MessageType == UserMessageType.Error) MessageBox.Show(msg.Message, msg.Title, MessageBoxButton.OK, MessageBoxImage.Error);
			else if (msg.MessageType == UserMessageType.Warning) MessageBox.Show(msg.Message, msg.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
			else MessageBox.Show(msg.Message, msg.Title, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		private void FocusMessageReceived(FocusMessage msg)
		{
			// Any other FocusElement value is ignored.
			if (msg.FocusElement == FocusElement.SearchTextBox) SearchTextBox.Focus();
			else if (msg.FocusElement == FocusElement.ResultsListBox) ResultsListBox.Focus();
		}
	}
}
