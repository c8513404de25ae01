/*
 * Runs the main window of a trading client: it shows the account deposit and group, open
 * positions, orders, a news feed, a configurable quote table and a chart panel, with one view
 * visible at a time. All data comes from static state on Program (client account, quote
 * instruments, config, news, quote and dealer servers). CreateForm must run after the constructor;
 * it localizes texts, applies column widths, builds the chart object and sets mbCreateQuotesList,
 * so the first UpdateSubscribedInstrument builds the quote columns. UpdateForm rebuilds the
 * positions and orders lists, while UpdatePositions and UpdateSubscribedInstrument rewrite cells
 * in place, matching rows by index or by instrument name. Dealing menu items create forms and
 * store them in Program fields, which the update methods then refresh when they are non-null.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BrameRo
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Declared in this part but built in the designer part, where it holds the apply and chart
		/// instruments submenus; CreateForm sets its text.
		/// </summary>
		public System.Windows.Forms.MenuItem m_oGraphicMenuItem;
		/// <summary>
		/// While true, the next UpdateSubscribedInstrument rebuilds the quote columns from config
		/// and clears all quote rows, then resets it to false.
		/// </summary>
		public bool mbCreateQuotesList = false;
		/// <summary>
		/// Created in CreateForm, so the key, paint and menu handlers check it for null before
		/// forwarding to it.
		/// </summary>
		public CGraphic m_oGraphic;

		/// <summary>
		/// Numbers are formatted with a fixed en-US culture, so the decimal separator is always a
		/// period whatever the device locale.
		/// </summary>
		System.Globalization.CultureInfo m_oCulture = new System.Globalization.CultureInfo("en-US");
        
		/// <summary>
		/// Only the designer controls exist after this; texts, widths, the chart and all list
		/// contents come from CreateForm.
		/// </summary>
		public MainForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Steps run in a set order: texts, default quote columns, stored widths, removal of the
		/// full-profit column, chart setup, list filling, then the initial positions view.
		/// </summary>
		public void CreateForm()
		{		
			label5.Text = Program.m_oLocalization.sPositions;
			label7.Text = Program.m_oLocalization.sNews;
			label6.Text = Program.m_oLocalization.sQuotes;
			label2.Text = Program.m_oLocalization.sOrders;
			label3.Text = Program.m_oLocalization.sDeposit;
			
			menuItem1.Text = Program.m_oLocalization.sMenu;
			menuItem2.Text = Program.m_oLocalization.sExit;
			menuItem6.Text = Program.m_oLocalization.sPositions;
			menuItem7.Text = Program.m_oLocalization.sOrders;
			menuItem4.Text = Program.m_oLocalization.sNews;
			menuItem5.Text = Program.m_oLocalization.sQuotes;
			menuItem3.Text = Program.m_oLocalization.sDealing;
			menuItem8.Text = Program.m_oLocalization.sDeal;
			menuItem9.Text = Program.m_oLocalization.sOrder;
			menuItem10.Text = Program.m_oLocalization.sOCO;
			menuItem11.Text = Program.m_oLocalization.sIfDone;
			menuItem15.Text = Program.m_oLocalization.sDeleteCancelledDoneOrder;
			menuItem12.Text = Program.m_oLocalization.sInstruments;
			menuItem13.Text = Program.m_oLocalization.sInformation;  //  Информация
			menuItem14.Text = Program.m_oLocalization.sSettings;
			menuItem19.Text = Program.m_oLocalization.sInstruments;
			menuItem17.Text = Program.m_oLocalization.sApply;
			m_oGraphicMenuItem.Text = Program.m_oLocalization.sGraphics;
			
			positionsListView.Columns[1].Text = Program.m_oLocalization.sInstrument;
			positionsListView.Columns[2].Text = Program.m_oLocalization.sLot;
			positionsListView.Columns[3].Text = Program.m_oLocalization.sProfit;
			positionsListView.Columns[4].Text = Program.m_oLocalization.sPPS;
			positionsListView.Columns[5].Text = Program.m_oLocalization.sPrice;
			positionsListView.Columns[6].Text = Program.m_oLocalization.sOpening;
			positionsListView.Columns[7].Text = Program.m_oLocalization.sFullProfit;
			
			ordersListView.Columns[1].Text = Program.m_oLocalization.sInstrument;
			ordersListView.Columns[2].Text = Program.m_oLocalization.sPrice;
			ordersListView.Columns[3].Text = Program.m_oLocalization.sLot;
			ordersListView.Columns[4].Text = Program.m_oLocalization.sStatus;
			ordersListView.Columns[5].Text = Program.m_oLocalization.sType;
			ordersListView.Columns[6].Text = Program.m_oLocalization.sDate;
			ordersListView.Columns[7].Text = Program.m_oLocalization.sTime;
			
			
			// Ensures the quote column list is not empty before createQuotesList reads it.
			setDefaultQuotesColumns();
			
			// The quote columns are not built here; the UpdateSubscribedInstrument call below sees
			// this flag and runs createQuotesList.
			mbCreateQuotesList = true;
			int i;
			// Each stored width is applied by index, so every stored index needs an existing
			// column; the widths run before column 7 is removed below.
			for(i = 0; i < Program.m_config.arPositionsListViewColumnsWidth.Count; i++)
			{
				positionsListView.Columns[i].Width = Program.m_config.arPositionsListViewColumnsWidth[i];
			}
			
			for(i = 0; i < Program.m_config.arOrdersListViewColumnsWidth.Count; i++)
			{
				ordersListView.Columns[i].Width = Program.m_config.arOrdersListViewColumnsWidth[i];
			}
            
			// These widths land on the designer's quote columns; createQuotesList, run later from
			// UpdateSubscribedInstrument, clears the columns and re-adds headers with its own
			// fixed widths.
			for(i = 0; i < Program.m_config.arTickListViewColumnsWidth.Count; i++)
			{
				ticksListView.Columns[i].Width = Program.m_config.arTickListViewColumnsWidth[i];
			}
			
			
			// Column 7 is the full-profit column; UpdateForm and UpdatePositions fill subitem 7
			// only for REAL and BUKA accounts, so the same two types must be checked in all three
			// places.
			if(Program.m_oClient.oAccount.nType!=ACCOUNT_TYPE.REAL && Program.m_oClient.oAccount.nType!=ACCOUNT_TYPE.BUKA)
			{
				positionsListView.Columns.RemoveAt(7);
			}
			GraphicsPanel.Hide();
			// The chart gets the panel bounds and this form, and the panel's mouse events are
			// forwarded to it.
			m_oGraphic = new CGraphic(new Rectangle(GraphicsPanel.Left, GraphicsPanel.Top, GraphicsPanel.Width, GraphicsPanel.Height), this);
			GraphicsPanel.MouseDown += new MouseEventHandler(m_oGraphic.OnMouseDown);
			GraphicsPanel.MouseMove += new MouseEventHandler(m_oGraphic.OnMouseMove);
			GraphicsPanel.MouseUp += new MouseEventHandler(m_oGraphic.OnMouseUp);
			m_oGraphic.Update();
			
			UpdateForm();
			// Blocks this thread, polling every 500 ms, until Program.m_oSpeshalForm is cleared
			// elsewhere; the quote, news and menu setup below waits for that.
			while(Program.m_oSpeshalForm!=null)
			{
				Thread.Sleep(500);
			}
			// Quote rows must exist before UpdateInstrumentsMenu, which checks toggle items by
			// looking up those rows.
			UpdateSubscribedInstrument();
			UpdateNewsList();
			UpdateInstrumentsMenu();
			// The positions view is shown first; the chart panel was already hidden above.
			label5.Show();
			positionsListView.Show();
			label2.Hide();
			ordersListView.Hide();
			label7.Hide();
			newsListView.Hide();
			label6.Hide();
			ticksListView.Hide();
			
			if (Program.m_oSpeshalForm != null) {
				this.Visible = false;
			}
		}
		~MainForm()
		{
					
		}

		/// <summary>
		/// Linear search comparing subitem 1, which holds the instrument name only while
		/// C_INSTRUMENT is the first configured quote column, as in the default list. Returns the
		/// first match, or null.
		/// </summary>
		private ListViewItem GetTickListViewItem(string sName)
		{
			foreach(ListViewItem oItem in ticksListView.Items)
			{
				if(oItem.SubItems[1].Text==sName)
				{
					return oItem;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Rebuilds both instrument menus from scratch. menuItem12 gets one toggle per 'A' or 'L'
		/// entry, checked when a quote row with that name exists. menuItem19 nests name, then
		/// field, then one item per symbol period; for example a name with entries for fields 'A'
		/// and 'B' gives one name item with two field items.
		/// </summary>
		public void UpdateInstrumentsMenu()
		{
			menuItem12.MenuItems.Clear();
			menuItem19.MenuItems.Clear();
			MenuItem oItem;
			MenuItem oNameItem;
			MenuItem oFieldItem;
			
			foreach(CQuotesInstrument oInstrument in Program.m_arQuotesInstruments)
			{
				// Only 'A' and 'L' entries get a toggle; menu_item_Click works out the partner
				// field to subscribe together with it.
				if (oInstrument.cField == 'A' || oInstrument.cField == 'L')
				{
					oItem = new MenuItem();
					oItem.Click +=new System.EventHandler(menu_item_Click);
					oItem.Text = oInstrument.sName;
					if(GetTickListViewItem(oInstrument.sName)!=null)
					{
						oItem.Checked = true;
					}
					menuItem12.MenuItems.Add(oItem);
				}
				
				oNameItem = null;

				// An existing name item is reused, so every field of one name nests under a single
				// entry.
				foreach(MenuItem oExistingItem in menuItem19.MenuItems)
				{
					if(oExistingItem.Text==oInstrument.sName)
					{
						oNameItem = oExistingItem;
						break;
					}
				}
				if(oNameItem==null)
				{
					oNameItem = new MenuItem();
					oNameItem.Text = oInstrument.sName;
					menuItem19.MenuItems.Add(oNameItem);
				}
				oFieldItem = new MenuItem();
				
				oFieldItem.Text = oInstrument.sField;
				
				oNameItem.MenuItems.Add(oFieldItem);
				
						
				foreach(CSymbol oSymbol in oInstrument.m_arSymbols)
				{
					MenuItem oItemSymbol = new MenuItem();
					oItemSymbol.Text = oSymbol.sPeriod;
					// Period items go through ChangeCurrentSymbolMenuClick, which passes the
					// clicked item on to the chart.
					oItemSymbol.Click += new System.EventHandler(this.ChangeCurrentSymbolMenuClick);
					oFieldItem.MenuItems.Add(oItemSymbol);
				}
			}
		}

		/// <summary>
		/// Runs in two phases: syncing the quote rows with the subscribed 'A' and 'L' entries, then
		/// writing cell values for each subscribed instrument with a valid value. All failures are
		/// caught and reported through Program.ExceptionMessage.
		/// </summary>
		public void UpdateSubscribedInstrument()
		{
			try
			{
				//  Создание списка тиков в первый раз
				if (mbCreateQuotesList)
				{
					createQuotesList();
					// Old rows are cleared because their subitems were laid out for the previous
					// columns.
					ticksListView.Items.Clear();
					mbCreateQuotesList = false;
				}
				List<ListViewItem> arListViewItemToRemove = new List<ListViewItem>();

				// Rows exist only for subscribed 'A' and 'L' entries, while this count covers
				// every instrument, so equal counts do not prove the rows match; when they are
				// equal the sync is skipped.
				if (ticksListView.Items.Count != Program.m_arQuotesInstruments.Count)
				{
					// Every current row starts on the removal list; rows found again for a
					// subscribed name are taken off it below.
					for (int k = 0; k < ticksListView.Items.Count; k++)
					{
						arListViewItemToRemove.Add(ticksListView.Items[k]);
					}

					foreach (CQuotesInstrument oInstrument in Program.m_arQuotesInstruments)
					{
						if (oInstrument.bIsSubscribed)
						{
							if (oInstrument.cField == 'A' || oInstrument.cField == 'L')
							{
								ListViewItem oNewItem = new ListViewItem("");
								oNewItem.Checked = true;

								// Every configured ID must be one of these cases: the fill loop
								// below advances its subitem index for each entry, so an ID adding
								// no subitem would shift all later cells.
								for (int l = 0; l < Program.m_config.arTickListViewColumns.Count; l++)
								{
									int nColumnID = Program.m_config.arTickListViewColumns[l];
									switch (nColumnID)
									{
										case Const.C_INSTRUMENT:
											oNewItem.SubItems.Add(oInstrument.sName);
											break;
										case Const.C_TIME:
											oNewItem.SubItems.Add(""); //Время 
											break;
										case Const.C_BIDLAST:
											oNewItem.SubItems.Add("");
											break;
										case Const.C_ASK:
											oNewItem.SubItems.Add("");
											break;
										case Const.C_PERCENT:
											oNewItem.SubItems.Add("");
											break;
										case Const.C_PREVRATE1:
											oNewItem.SubItems.Add("");
											break;
										case Const.C_PREVRATE2:
											oNewItem.SubItems.Add("");
											break;
										case Const.C_MAXRATETIME:
											oNewItem.SubItems.Add("");
											break;
										case Const.C_MINRATETIME:
											oNewItem.SubItems.Add("");
											break;
										case Const.C_MAXRATE:
											oNewItem.SubItems.Add("");
											break;
										case Const.C_MINRATE:
											oNewItem.SubItems.Add("");
											break;
										case Const.C_OPENRATE:
											oNewItem.SubItems.Add("");
											break;
									}
								}

								try
								{
									// An existing row for the name is kept and the freshly built
									// one is dropped; when no row exists, oItem is null, the new
									// row is added, and removing null from the list changes
									// nothing.
									ListViewItem oItem = GetTickListViewItem(oInstrument.sName);
									if (!ticksListView.Items.Contains(oItem))
									{
										ticksListView.Items.Add(oNewItem);
									}
									arListViewItemToRemove.Remove(oItem);
								}

								catch (Exception e)
								{
									Program.ExceptionMessage(e);
								}
							}
						}
					}
				}

				// Rows still listed belong to names that are no longer subscribed 'A' or 'L'
				// entries.
				if (arListViewItemToRemove.Count != 0)
				{
					for (int k = 0; k < arListViewItemToRemove.Count; k++)
					{
						ticksListView.Items.Remove(arListViewItemToRemove[k]);
					}
				}


				foreach (CQuotesInstrument oInstrument in Program.m_arQuotesInstruments)
				{
					// Instruments without a valid value leave their row's cells as they were.
					if (oInstrument.bIsSubscribed && oInstrument.bValidValue)
					{
						// The open dealing forms showing this instrument get its quote as well.
						if (Program.m_oNewPositionForm != null && Program.m_oNewPositionForm.sCurrentInstrumentName == oInstrument.sName) Program.m_oNewPositionForm.SetCurrentInstrumentData(oInstrument);
						if (Program.m_oNewOrderForm != null && Program.m_oNewOrderForm.sCurrentInstrumentName == oInstrument.sName) Program.m_oNewOrderForm.SetCurrentInstrumentData(oInstrument);
						if (Program.m_oNewOCOOrderForm != null && Program.m_oNewOCOOrderForm.sCurrentInstrumentName == oInstrument.sName) Program.m_oNewOCOOrderForm.SetCurrentInstrumentData(oInstrument);
						if (Program.m_oNewIDOrderForm != null && Program.m_oNewIDOrderForm.sCurrentInstrumentName == oInstrument.sName) Program.m_oNewIDOrderForm.SetCurrentInstrumentData(oInstrument);
						// Rows are found by name, so separate field entries of the same name, such
						// as 'A' and 'B', all update one row.
						ListViewItem oItem = GetTickListViewItem(oInstrument.sName);
						if (oItem != null)
						{

							// The arrow and color compare the previous value with the current one:
							// a rise gives image 0 and green, a fall image 1 and red, no change no
							// image and black.
							if (oInstrument.fLastValue < oInstrument.fValue)
							{
								oItem.ImageIndex = 0;
								oItem.ForeColor = Color.Green;

							}
							else if (oInstrument.fLastValue > oInstrument.fValue)
							{
								oItem.ImageIndex = 1;
								oItem.ForeColor = Color.Red;

							}
							else
							{
								oItem.ImageIndex = -1;
								oItem.ForeColor = Color.Black;
							}

							int nSubItemIndex = 1;

							// nSubItemIndex starts at 1 because subitem 0 belongs to the fixed blank
							// first column that createQuotesList always adds. Each configured
							// column ID then maps to the next subitem in config order, so the
							// config list must not change between building the rows and filling
							// them.
							for (int l = 0; l < Program.m_config.arTickListViewColumns.Count; nSubItemIndex++, l++)
							{
								int nColumnID = Program.m_config.arTickListViewColumns[l];
								switch (nColumnID)
								{
									case Const.C_TIME:
										// The quoted colons keep ':' as the separator whatever the
										// culture's time separator.
										oItem.SubItems[nSubItemIndex].Text = oInstrument.dtValueTime.ToString("HH':'mm':'ss");
										break;

									case Const.C_BIDLAST:
										// For any field other than 'B' or 'L' the value goes into
										// the cell right after Bid/Last, which is the Ask cell
										// only when C_ASK directly follows C_BIDLAST in config, as
										// in the default list.
										if (oInstrument.cField == 'B' || oInstrument.cField == 'L')
										{
											// The format string comes from the instrument's
											// precision; with nPrecisionDigits 4, a value of
											// 1.23456 uses "F4" and shows "1.2346".
											oItem.SubItems[nSubItemIndex].Text = oInstrument.fValue.ToString("F" + oInstrument.nPrecisionDigits.ToString(), m_oCulture);
										}
										else
										{
											if (Program.m_config.arTickListViewColumns.Contains(Const.C_ASK))
												oItem.SubItems[nSubItemIndex + 1].Text = oInstrument.fValue.ToString("F" + oInstrument.nPrecisionDigits.ToString(), m_oCulture);
										}
										break;

									case Const.C_ASK:
										if (oInstrument.cField == 'A')
										{
											oItem.SubItems[nSubItemIndex].Text = oInstrument.fValue.ToString("F" + oInstrument.nPrecisionDigits.ToString(), m_oCulture);
										}
										break;

									case Const.C_PERCENT:
										// Percent change from the open: a value of 1.1 with an
										// open of 1.0 gives (1.1 / 1.0 - 1) * 100 = 10.00. A zero
										// open gives an infinite or NaN float rather than an
										// exception.
										float fPercent = (oInstrument.fValue / oInstrument.fOpen - 1) * 100;
										oItem.SubItems[nSubItemIndex].Text = fPercent.ToString("F2", m_oCulture);
										break;

									case Const.C_PREVRATE1:
										oItem.SubItems[nSubItemIndex].Text = oInstrument.fLastValue.ToString("F" + oInstrument.nPrecisionDigits.ToString(), m_oCulture);
										break;

									case Const.C_PREVRATE2:
										oItem.SubItems[nSubItemIndex].Text = oInstrument.fLastValue2.ToString("F" + oInstrument.nPrecisionDigits.ToString(), m_oCulture);
										break;

									case Const.C_MAXRATETIME:
										oItem.SubItems[nSubItemIndex].Text = oInstrument.dtHighValueTime.ToString("HH':'mm':'ss");
										break;

									case Const.C_MINRATETIME:
										oItem.SubItems[nSubItemIndex].Text = oInstrument.dtLowValueTime.ToString("HH':'mm':'ss");
										break;

									case Const.C_MAXRATE:
										oItem.SubItems[nSubItemIndex].Text = oInstrument.fHigh.ToString("F" + oInstrument.nPrecisionDigits.ToString(), m_oCulture);
										break;

									case Const.C_MINRATE:
										oItem.SubItems[nSubItemIndex].Text = oInstrument.fLow.ToString("F" + oInstrument.nPrecisionDigits.ToString(), m_oCulture);
										break;

									case Const.C_OPENRATE:
										oItem.SubItems[nSubItemIndex].Text = oInstrument.fOpen.ToString("F" + oInstrument.nPrecisionDigits.ToString(), m_oCulture);
										break;
								}
							}

						}
					}
				}
			}
			catch (Exception e)
			{
				Program.ExceptionMessage(e);
			}
		}

		/// <summary>
		/// Rewrites the profit, pips, rate and full-profit cells in place, matching rows to
		/// positions by index. It acts only when the row count equals the position count;
		/// UpdateForm adds no row for a position without an instrument, so one such position stops
		/// all in-place updates until the next rebuild.
		/// </summary>
		public void UpdatePositions()
		{
			try
			{
				if (Program.m_oClient.oAccount.m_arPositions.Count > 0 && positionsListView.Items.Count == Program.m_oClient.oAccount.m_arPositions.Count)
				{
					int nItemIndex = 0;
					foreach (CPosition oPosition in Program.m_oClient.oAccount.m_arPositions)
					{
						// These stay "n/a" when the position has no instrument or its quote is
						// missing or invalid.
						string sProfit = "n/a";
						string sCurrentRate = "n/a";
						string sPipsProfit = "n/a";
						string sFullProfit = "n/a";

						ListViewItem oItem = positionsListView.Items[nItemIndex];
						oItem.ForeColor = Color.Black;
						if (oPosition.oInstrument != null)
						{
							CQuotesInstrument oQuotesInstrument = Program.GetInstrument(oPosition.oInstrument.sName, oPosition.cInstrumentRequestLetter);
							if (oQuotesInstrument != null && oQuotesInstrument.bValidValue)
							{
								int nPipsProfit = oPosition.GetPipsProfit();
								float fProfit = oPosition.GetProfit();
								sCurrentRate = oQuotesInstrument.fValue.ToString("F" + oQuotesInstrument.nPrecisionDigits.ToString(), m_oCulture);
								sProfit = fProfit.ToString("F2", m_oCulture);
								sPipsProfit = nPipsProfit.ToString(m_oCulture);
								// Color follows the sign of the pips profit; zero stays black.
								if (nPipsProfit > 0)
								{
									oItem.ForeColor = Color.Green;
								}
								else if (nPipsProfit < 0)
								{
									oItem.ForeColor = Color.Red;
								}



								if (Program.m_oClient.oAccount.nType == ACCOUNT_TYPE.REAL || Program.m_oClient.oAccount.nType == ACCOUNT_TYPE.BUKA)
								{
									// Full profit is the stored amount plus the current profit,
									// for example 12.50 + 3.25 = 15.75.
									float fFullProfit = oPosition.fFullProfit + fProfit;
									sFullProfit = fFullProfit.ToString("F2", m_oCulture);
								}
							}
						}

						// Subitems 3, 4, 5 and 7 follow the add order in UpdateForm: blank, name,
						// lot, profit, pips, rate, opening, full profit; the name, lot and opening
						// cells are not rewritten here.
						oItem.SubItems[3].Text = sProfit;
						oItem.SubItems[4].Text = sPipsProfit;
						oItem.SubItems[5].Text = sCurrentRate;
						if (Program.m_oClient.oAccount.nType == ACCOUNT_TYPE.REAL || Program.m_oClient.oAccount.nType == ACCOUNT_TYPE.BUKA)
						{
							oItem.SubItems[7].Text = sFullProfit;
						}

						nItemIndex++;
					}
				}
			}
			catch (Exception e)
			{
				Program.ExceptionMessage(e);
			}
		}

		/// <summary>
		/// Rebuilds the header labels and the positions and orders lists from the account, then has
		/// every open dealing form refresh itself.
		/// </summary>
		public void UpdateForm()
		{
			try
			{
				// A negative deposit leaves the label's previous text in place.
				if (Program.m_oClient.oAccount.fDeposit >= 0)
				{
					label1.Text = Program.m_oClient.oAccount.fDeposit.ToString("0.00", m_oCulture);
				}
				label4.Text = Program.m_oClient.oAccount.sGroupName;

				//
				//  Позиции
				//
				positionsListView.Items.Clear();
				if (Program.m_oClient.oAccount.m_arPositions.Count > 0)
				{
					foreach (CPosition oPosition in Program.m_oClient.oAccount.m_arPositions)
					{
						string sProfit = "n/a";
						string sCurrentRate = "n/a";
						string sPipsProfit = "n/a";
						string sFullProfit = "n/a";
						ListViewItem oItem = new ListViewItem("");
						oItem.ForeColor = Color.Black;
						// Positions without an instrument get no row, which both UpdatePositions
						// and menuItem8_Click depend on for index matching.
						if (oPosition.oInstrument != null)
						{
							CQuotesInstrument oQuotesInstrument = Program.GetInstrument(oPosition.oInstrument.sName, oPosition.cInstrumentRequestLetter);
							if (oQuotesInstrument != null && oQuotesInstrument.bValidValue)
							{
								int nPipsProfit = oPosition.GetPipsProfit();
								float fProfit = oPosition.GetProfit();
								sCurrentRate = oQuotesInstrument.fValue.ToString("F" + oQuotesInstrument.nPrecisionDigits.ToString(), m_oCulture);
								sProfit = fProfit.ToString("F2", m_oCulture);
								sPipsProfit = nPipsProfit.ToString(m_oCulture);
								if (nPipsProfit > 0)
								{
									oItem.ForeColor = Color.Green;
								}
								else if (nPipsProfit < 0)
								{
									oItem.ForeColor = Color.Red;
								}



								if (Program.m_oClient.oAccount.nType == ACCOUNT_TYPE.REAL || Program.m_oClient.oAccount.nType == ACCOUNT_TYPE.BUKA)
								{
									float fFullProfit = oPosition.fFullProfit + fProfit;
									sFullProfit = fFullProfit.ToString("F2", m_oCulture);
								}
							}
							oItem.Checked = true;

							// A positive lot gets image 0; a zero or negative lot gets image 1.
							if (oPosition.fLot > 0)
							{
								oItem.ImageIndex = 0;
							}
							else
							{
								oItem.ImageIndex = 1;
							}
							oItem.SubItems.Add(oPosition.oInstrument.sName);
							oItem.SubItems.Add(oPosition.fLot.ToString("F3", m_oCulture));
							oItem.SubItems.Add(sProfit);
							oItem.SubItems.Add(sPipsProfit);
							oItem.SubItems.Add(sCurrentRate);
							// The opening rate uses the position's own instrument precision, not
							// that of the quote instrument.
							oItem.SubItems.Add(oPosition.fCorrectRate.ToString("F" + oPosition.oInstrument.nPrecisionDigits.ToString(), m_oCulture));

							if (Program.m_oClient.oAccount.nType == ACCOUNT_TYPE.REAL || Program.m_oClient.oAccount.nType == ACCOUNT_TYPE.BUKA)
							{
								oItem.SubItems.Add(sFullProfit);
							}

							positionsListView.Items.Add(oItem);
						}
					}
				}
				//
				//  Ордера
				//
				ordersListView.Items.Clear();
				if (Program.m_oClient.oAccount.m_arOrders.Count > 0)
				{
					foreach (COrder oOrder in Program.m_oClient.oAccount.m_arOrders)
					{
						ListViewItem oItem = new ListViewItem("");
						// Icons: a simple order with both link IDs zero has none and a linked one
						// image 1; an OCO order gets 0 when its ID is below its first linked ID,
						// else 1, so orders 5 and 6 linked to each other get 0 and 1; an on-issue
						// order gets 2.
						switch (oOrder.nTypeID)
						{
							case ORDER_TYPE.SIMPLE:
								if (oOrder.nLinkedOrder1ID == oOrder.nLinkedOrder2ID && oOrder.nLinkedOrder2ID == 0)
								{
									oItem.ImageIndex = -1;
								}
								else
								{
									oItem.ImageIndex = 1;
								}
								break;
							case ORDER_TYPE.ONE_CANCEL_ANOTHER:
								if (oOrder.nID < oOrder.nLinkedOrder1ID)
								{
									oItem.ImageIndex = 0;
								}
								else
								{
									oItem.ImageIndex = 1;
								}
								break;
							case ORDER_TYPE.ON_ISSUE:
								oItem.ImageIndex = 2;
								break;
						}

						oItem.ForeColor = Color.Black;
						if (oOrder.nState == ORDER_STATE.DONE)
						{
							oItem.BackColor = Color.LightBlue;
						}
						// Without an instrument the name and price cells are not added, so lot,
						// status, type, date and time each land two columns to the left.
						if (oOrder.oInstrument != null)
						{
							oItem.SubItems.Add(oOrder.oInstrument.sName);
							oItem.SubItems.Add(oOrder.fCorrectPrice.ToString("F" + oOrder.oInstrument.nPrecisionDigits.ToString(), m_oCulture));
						}
						oItem.SubItems.Add(oOrder.fLot.ToString("F3", m_oCulture));
						oItem.SubItems.Add(oOrder.sStatus);
						oItem.SubItems.Add(oOrder.sType);
						oItem.SubItems.Add(oOrder.dtDateTime.Date.ToShortDateString());
						// The time of day is a TimeSpan, shown as hours, minutes and seconds, with
						// a fraction when the time has one.
						oItem.SubItems.Add(oOrder.dtDateTime.TimeOfDay.ToString());

						ordersListView.Items.Add(oItem);
					}
				}

				if (Program.m_oNewPositionForm != null)
				{
					Program.m_oNewPositionForm.UpdateForm();
				}

				if (Program.m_oNewOrderForm != null)
				{
					Program.m_oNewOrderForm.UpdateForm();
				}

				if (Program.m_oNewOCOOrderForm != null)
				{
					Program.m_oNewOCOOrderForm.UpdateForm();
				}
				if (Program.m_oNewIDOrderForm != null)
				{
					Program.m_oNewIDOrderForm.UpdateForm();
				}
			}
			catch (NullReferenceException e)
			{
				Program.ExceptionMessage(e);
			}
			catch (Exception e)
			{
				Program.ExceptionMessage(e);
			}
		}

		/// <summary>
		/// Toggles a quote subscription for the clicked name: an existing quote row means
		/// unsubscribe, otherwise subscribe. 'A' entries are handled together with 'B', and 'L'
		/// entries with 'P'.
		/// </summary>
		private void menu_item_Click(object sender, System.EventArgs e)
		{
			MenuItem oMenuItem = (MenuItem)sender;
			bool bIsLastField = false;
			// Instruments with field 'A' are looked up first. GetInstrument creates missing entries,
			// so the 'L' lookup is reached only for an empty name, and that returns null as well;
			// the 'A'/'B' pair is the one subscribed or unsubscribed.
			CQuotesInstrument oInstrument = Program.GetInstrument(oMenuItem.Text, 'A');
			if (oInstrument == null) {
				oInstrument = Program.GetInstrument(oMenuItem.Text, 'L');
				bIsLastField = true;
			}

			if (oInstrument == null)
				return;
			
			if(GetTickListViewItem(oMenuItem.Text)!=null)
			{
				if (bIsLastField)
				{
					Program.m_oQuotesServer.UnsubscribeInstrument(oMenuItem.Text, 'L');
					Program.m_oQuotesServer.UnsubscribeInstrument(oMenuItem.Text, 'P');
				}
				else
				{
					// An 'A'/'B' pair stays subscribed while any position uses the name, either as
					// its instrument or as its non-blank sXQuote; the click then does nothing.
					foreach (CPosition oPosition in Program.m_oClient.oAccount.m_arPositions)
					{
						if (oPosition.oInstrument != null && (oPosition.oInstrument.sName == oMenuItem.Text || (oPosition.oInstrument.sXQuote.Trim() != "" && oPosition.oInstrument.sXQuote == oMenuItem.Text)))
						{
							return;
						}
					}
					Program.m_oQuotesServer.UnsubscribeInstrument(oMenuItem.Text, 'A');
					Program.m_oQuotesServer.UnsubscribeInstrument(oMenuItem.Text, 'B');
				}
			}
			else {
				if (bIsLastField)
				{
					Program.m_oQuotesServer.SubscribeInstrument(oMenuItem.Text, 'L');
					Program.m_oQuotesServer.SubscribeInstrument(oMenuItem.Text, 'P');
				}
				else
				{
					Program.m_oQuotesServer.SubscribeInstrument(oMenuItem.Text, 'A');
					Program.m_oQuotesServer.SubscribeInstrument(oMenuItem.Text, 'B');
				}
			}
			// The server data is refreshed before the rows are synced; the menu check marks change
			// only when UpdateInstrumentsMenu runs again.
			Program.m_oQuotesServer.UpdateInstrumentsData();
			UpdateSubscribedInstrument();
			
		}

		/// <summary>
		/// Turns its timer off first, so each enabling of the timer gives one reset of all quote
		/// row backgrounds to white.
		/// </summary>
		public  void ResetTicksListViewColorsCallback(Object sender, EventArgs e)
		{
			m_oResetTicksListViewColorsTimer.Enabled = false;
			foreach(ListViewItem oItem in ticksListView.Items)
			{
				if(oItem.BackColor != Color.White)
				{
					oItem.BackColor = Color.White;
				}
			}
		}

		/// <summary>
		/// Adds every unpublished news item and marks it published, so each later call adds only
		/// new items.
		/// </summary>
		public void UpdateNewsList()
		{
			try
			{
				ListViewItem oItem;
				// A reloaded history has no published item yet: its rows replace the old ones.
				if(!Program.m_oNewsServer.m_arNews.Exists(delegate(CNews o) { return o.bIsPublished; }))
					newsListView.Items.Clear();
				foreach(CNews oNews in Program.m_oNewsServer.m_arNews)
				{
					if(!oNews.bIsPublished)
					{
						oItem = new ListViewItem(oNews.dtDateTime.ToShortTimeString());
						oItem.SubItems.Add(oNews.sText);
						oItem.SubItems.Add(oNews.dtDateTime.ToString());
						oItem.Tag = oNews;
						if(oNews.bRed)
							oItem.ForeColor = Color.Red;
						// Unread items get a light blue background; opening one through
						// OnNewsListItemCheck turns it white.
						if(!oNews.m_bReaded)
							oItem.BackColor = Color.LightBlue;
						else
							oItem.BackColor = Color.White;
						// The top row's full date text in subitem 2 is parsed back with the
						// current culture, the same culture ToString used; with a top row at
						// 10:00, an item at 10:05 goes on top and one at 09:50 goes to the bottom.
						if((newsListView.Items.Count==0)||(newsListView.Items.Count!=0 && oNews.dtDateTime>DateTime.Parse(newsListView.Items[0].SubItems[2].Text)))
						{
							newsListView.Items.Insert(0, oItem);
						}
						else
						{
							newsListView.Items.Add(oItem);
						}
						oNews.bIsPublished = true;
					}
				}
			}
			
			catch(Exception e)
			{
				Program.ExceptionMessage(e);
			}
		}

		private void OnOrderListSelectedIndexChange(object sender, System.EventArgs e)
		{
		}

		
		/// <summary>
		/// The exit flag is set before Close, so it is already true while the form closes.
		/// </summary>
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			Program.m_bExit = true;
			Close();
		}

		
		/// <summary>
		/// Each view handler shows one label and list and hides the other lists and the chart
		/// panel.
		/// </summary>
		private void menuItem6_Click(object sender, System.EventArgs e)
		{
			label5.Show();
			positionsListView.Show();
			positionsListView.Focus();
			label2.Hide();
			ordersListView.Hide();
			label7.Hide();
			newsListView.Hide();
			label6.Hide();
			ticksListView.Hide();
			GraphicsPanel.Hide();
		}

		private void menuItem7_Click(object sender, System.EventArgs e)
		{

			label5.Hide();
			positionsListView.Hide();
			label2.Show();
			ordersListView.Show();
			ordersListView.Focus();
			label7.Hide();
			newsListView.Hide();
			label6.Hide();
			ticksListView.Hide();
			GraphicsPanel.Hide();
		}
		

		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			label5.Hide();
			positionsListView.Hide();
			label2.Hide();
			ordersListView.Hide();
			label7.Show();
			newsListView.Show();
			newsListView.Focus();
			label6.Hide();
			ticksListView.Hide();
			GraphicsPanel.Hide();
		}

		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			label5.Hide();
			positionsListView.Hide();
			label2.Hide();
			ordersListView.Hide();
			label7.Hide();
			newsListView.Hide();
			label6.Show();
			ticksListView.Show();
			ticksListView.Focus();
			GraphicsPanel.Hide();
		}
		
		/// <summary>
		/// Wired to ItemActivate; acts only when exactly one row is selected.
		/// </summary>
		private void OnNewsListItemCheck(object sender, System.EventArgs e)
		{
			ListView.SelectedIndexCollection oSelectedItem = newsListView.SelectedIndices;
			if(oSelectedItem.Count==1)
			{
				// Each row holds its news item, since rows newer than the top one are inserted
				// above it and the list order can differ from the collection order.
				CNews oNews = (CNews)newsListView.Items[oSelectedItem[0]].Tag;
				// The item is marked read and its row turned white after the extended text is
				// requested.
				Program.m_oNewsServer.ShowExtendedNews(oNews);
				oNews.m_bReaded = true;
				newsListView.Items[oSelectedItem[0]].BackColor = System.Drawing.Color.White;
			}
		}

		private void menuItem13_Click(object sender, System.EventArgs e)
		{
			InformationForm oInformation = new InformationForm();
			oInformation.UpdateForm();
			oInformation.Show();
		}

		/// <summary>
		/// Hides all lists and shows the chart panel under the quotes label.
		/// </summary>
		private void menuItem17_Click(object sender, System.EventArgs e)
		{
			label5.Hide();
			positionsListView.Hide();
			label2.Hide();
			ordersListView.Hide();
			label7.Hide();
			newsListView.Hide();
			label6.Show();
			ticksListView.Hide();

			GraphicsPanel.Show();
			
			
			GraphicsPanel.Show();
			
		}

		/// <summary>
		/// Same view as the apply item: chart panel shown, lists hidden.
		/// </summary>
		private void m_oGraphicMenuItem_Click(object sender, System.EventArgs e)
		{
			label5.Hide();
			positionsListView.Hide();
			label2.Hide();
			ordersListView.Hide();
			label7.Hide();
			newsListView.Hide();
			label6.Show();
			ticksListView.Hide();

			GraphicsPanel.Show();
			GraphicsPanel.Show();
		
		}

		/// <summary>
		/// Each call creates a new deal form and stores it in Program, where UpdateForm and
		/// UpdateSubscribedInstrument find it for refreshes.
		/// </summary>
		private void menuItem8_Click(object sender, System.EventArgs e)
		{
			ListView.SelectedIndexCollection oSelectedItem = positionsListView.SelectedIndices;
			Program.m_oNewPositionForm = new NewPositionForm();
			if(oSelectedItem.Count==1)
			{
				// The selected row index is used as the index among the positions with an
				// instrument, the only ones UpdateForm adds rows for, in the same order.
				Program.m_oNewPositionForm.SetPositionAsDefault(Program.m_oClient.oAccount.m_arPositions.FindAll(delegate(CPosition oPosition) { return oPosition.oInstrument != null; })[oSelectedItem[0]]);
			}			
			Program.m_oNewPositionForm.Show();
		}

		/// <summary>
		/// The selected row index is used directly as the order index, which holds because
		/// UpdateForm adds one row per order in list order; with no single selection, null is
		/// passed as the default order.
		/// </summary>
		private void menuItem9_Click(object sender, System.EventArgs e)
		{
			ListView.SelectedIndexCollection oSelectedItem = ordersListView.SelectedIndices;
			COrder oOrder=null;
			if(oSelectedItem.Count==1)
			{
				oOrder = Program.m_oClient.oAccount.m_arOrders[oSelectedItem[0]];
				
			}
			Program.m_oNewOrderForm = new NewOrderForm();
			Program.m_oNewOrderForm.SetOrderAsDefault(oOrder);
			Program.m_oNewOrderForm.Show();
		}

		private void menuItem10_Click(object sender, System.EventArgs e)
		{
			Program.m_oNewOCOOrderForm = new NewOCOOrderForm();
			Program.m_oNewOCOOrderForm.Show();
		}

		private void menuItem11_Click(object sender, System.EventArgs e)
		{
			Program.m_oNewIDOrderForm = new NewIDOrderForm();
			Program.m_oNewIDOrderForm.Show();
		}

		private void menuItem14_Click(object sender, System.EventArgs e)
		{
			PropertiesForm oProperties = new PropertiesForm();
			oProperties.Show();
		}

		/// <summary>
		/// Only done or cancelled orders are passed to the dealer server; any other selected order
		/// is left alone.
		/// </summary>
		private void menuItem15_Click(object sender, System.EventArgs e)
		{
			ListView.SelectedIndexCollection oSelectedItem = ordersListView.SelectedIndices;
			if(oSelectedItem.Count==1)
			{
				COrder oOrder = Program.m_oClient.oAccount.m_arOrders[oSelectedItem[0]];
				if(oOrder.nState==ORDER_STATE.DONE || oOrder.nState==ORDER_STATE.CANCELLED)
				{
					Program.m_oDealerServer.RemoveDoneOrder(oOrder);
				}
			}
		}

		private void positionListViewItemActivate(object sender, System.EventArgs e)
		{
			
		}
		
		/// <summary>
		/// Arrow keys drive the chart: up zooms in, down zooms out, left and right scroll one step.
		/// They act even while the chart panel is hidden.
		/// </summary>
		private void MainForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case Keys.Up:
				{
					if(m_oGraphic!=null)
					{
						m_oGraphic.ZoomIn();
					}
					break;
				}
				case Keys.Down:
				{
					if(m_oGraphic!=null)
					{
						m_oGraphic.ZoomOut();
					}
					break;
					
				}
				case Keys.Left:
				{
					if(m_oGraphic!=null)
					{
						m_oGraphic.Scroll(-1);
					}
					break;
				}
				case Keys.Right:
				{
					if(m_oGraphic!=null)
					{
						m_oGraphic.Scroll(+1);
					}
					break;
				}
			}			
		}

		/// <summary>
		/// Defaults are added only to an empty list, so a saved column choice is kept; the default
		/// puts the instrument first, which GetTickListViewItem needs.
		/// </summary>
		private void setDefaultQuotesColumns()
		{
			if(Program.m_config.arTickListViewColumns.Count==0)
			{
				Program.m_config.arTickListViewColumns.Add(Const.C_INSTRUMENT);
				Program.m_config.arTickListViewColumns.Add(Const.C_TIME);
				Program.m_config.arTickListViewColumns.Add(Const.C_BIDLAST);
				Program.m_config.arTickListViewColumns.Add(Const.C_ASK);
			}
		}

		/// <summary>
		/// Clears the quote columns and re-adds the designer's header objects in config order after
		/// a fixed 7-pixel blank first column, which is why cell filling starts at subitem 1.
		/// </summary>
		private void createQuotesList()
		{
			ticksListView.Columns.Clear();
			columnHeader19.Width = 7;
			ticksListView.Columns.Add(columnHeader19);

			for(int i=0; i<Program.m_config.arTickListViewColumns.Count; i++)
			{
				int nColumnID = Program.m_config.arTickListViewColumns[i];
				switch(nColumnID)
				{
					case Const.C_INSTRUMENT:
						columnHeader13.Text = Program.m_oLocalization.sInstrument;
						columnHeader13.Width = 44;
						ticksListView.Columns.Add(columnHeader13);
						break;
					case Const.C_TIME:
						columnHeader14.Text = Program.m_oLocalization.sTime;
						columnHeader14.Width = 55;
						ticksListView.Columns.Add(columnHeader14);
						break;
					case Const.C_BIDLAST:
						columnHeader15.Text = Program.m_oLocalization.sBidLast;
						columnHeader15.Width = 55;
						ticksListView.Columns.Add(columnHeader15);
						break;
					case Const.C_ASK:
						columnHeader16.Text = Program.m_oLocalization.sAsk;
						columnHeader16.Width = 55;
						ticksListView.Columns.Add(columnHeader16);
						break;
					case Const.C_PERCENT:
						columnHeader29.Text = Program.m_oLocalization.sPercent;
						columnHeader29.Width = 55;
						ticksListView.Columns.Add(columnHeader29);
						break;
					case Const.C_PREVRATE1:
						columnHeader30.Text = Program.m_oLocalization.sPrevRate1;
						columnHeader30.Width = 55;
						ticksListView.Columns.Add(columnHeader30);
						break;
					case Const.C_PREVRATE2:
						columnHeader31.Text = Program.m_oLocalization.sPrevRate2;
						columnHeader31.Width = 55;
						ticksListView.Columns.Add(columnHeader31);
						break;
					case Const.C_MAXRATETIME:
						columnHeader27.Text = Program.m_oLocalization.sMaxRateTime;
						columnHeader27.Width = 55;
						ticksListView.Columns.Add(columnHeader27);
						break;
					case Const.C_MINRATETIME:
						columnHeader28.Text = Program.m_oLocalization.sMinRateTime;
						columnHeader28.Width = 55;
						ticksListView.Columns.Add(columnHeader28);
						break;
					case Const.C_MAXRATE:
						columnHeader24.Text = Program.m_oLocalization.sMaxRate;
						columnHeader24.Width = 55;
						ticksListView.Columns.Add(columnHeader24);
						break;
					case Const.C_MINRATE:
						columnHeader25.Text = Program.m_oLocalization.sMinRate;
						columnHeader25.Width = 55;
						ticksListView.Columns.Add(columnHeader25);
						break;
					case Const.C_OPENRATE:
						columnHeader26.Text = Program.m_oLocalization.sOpenRate;
						columnHeader26.Width = 55;
						ticksListView.Columns.Add(columnHeader26);
						break;
				}

			}
		}

		/// <summary>
		/// Shows the extended news text in a non-modal window, only when there is text.
		/// </summary>
		public void ShowNewsForm()
		{
			if(Program.m_oNewsServer != null && Program.m_oNewsServer.m_sExtendedNews.Length>0)
			{
				MessageForm oForm = new MessageForm();
				oForm.SetText(Program.m_oNewsServer.m_sExtendedNews);
				oForm.Show();
			}
		}
		
		/// <summary>
		/// Shows the dealer message modally once per run; the flag is set only after a non-empty
		/// message was shown, so an empty message leaves it clear for a later one.
		/// </summary>
		public void ShowDealerMessage()
		{
			if(!Program.m_bDealerMessageShown)
			{
				string sMessage = Program.m_sDealerMessage;
				if(sMessage.Length>0)
				{
					MessageForm oForm = new MessageForm();
					oForm.SetText(sMessage);
					oForm.ShowDialog();
					Program.m_bDealerMessageShown = true;
				}
			}
		}
		
		/// <summary>
		/// Builds the restrictions form only when a client exists and its account has restrictions.
		/// </summary>
		public void ShowAccountRestrictsForm()
		{
			if(Program.m_oClient != null && Program.m_oClient.oAccount.m_arRectricts.Count!=0)
			{
				AccountRestrictsForm oForm = new AccountRestrictsForm();
				oForm.UpdateForm();
			}
		}

		/// <summary>
		/// Recomputes the chart, then Refresh repaints the panel at once through
		/// OnGraphicsPanelPaint.
		/// </summary>
		public void UpdateGraphic()
		{
			try
			{
				if(m_oGraphic!=null)
				{
					m_oGraphic.Update();
					GraphicsPanel.Refresh();
				}
			}
                	catch(Exception e)
			{
				Program.ExceptionMessage(e);
			}
		}

		/// <summary>
		/// After new history the view jumps to the newest candles, and indicators are recalculated
		/// before the chart update and repaint use them.
		/// </summary>
		public void HistoryDataReceived()
		{
			try
			{
				if(m_oGraphic!=null)
				{
					m_oGraphic.ShowNewestCandles();
					m_oGraphic.CalculateIndicators();
					m_oGraphic.Update();
					GraphicsPanel.Refresh();
				}
			}
			catch(Exception e)
			{
				Program.ExceptionMessage(e);
			}
		}
		
		private void OnGraphicsPanelPaint(object sender, PaintEventArgs e)
		{
			if(m_oGraphic != null)
			{
				m_oGraphic.OnPaint(sender, e);
			}
		}

		/// <summary>
		/// The original sender is passed on, so the chart sees which period item was clicked.
		/// </summary>
		private void ChangeCurrentSymbolMenuClick(object sender, System.EventArgs e)
		{
			if (m_oGraphic != null)
			{
				m_oGraphic.ChangeCurrentSymbolMenuClick(sender, e);
			}
		}
	}
}
