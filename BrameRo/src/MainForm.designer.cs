namespace BrameRo
{
	partial class MainForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Required method for Designer support - do not modify								 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.m_oGraphicMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem17 = new System.Windows.Forms.MenuItem();
			this.menuItem19 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.UpDownArrowsImageList = new System.Windows.Forms.ImageList();
			this.label4 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.ordersListView = new System.Windows.Forms.ListView();
			this.columnHeader17 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader10 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader12 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader11 = new System.Windows.Forms.ColumnHeader();
			this.OrdersImageList = new System.Windows.Forms.ImageList();
			this.label2 = new System.Windows.Forms.Label();
			this.newsListView = new System.Windows.Forms.ListView();
			this.columnHeader21 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader20 = new System.Windows.Forms.ColumnHeader();
			this.ticksListView = new System.Windows.Forms.ListView();
			this.columnHeader19 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader13 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader14 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader15 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader16 = new System.Windows.Forms.ColumnHeader();
			this.m_oResetTicksListViewColorsTimer = new System.Windows.Forms.Timer();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.MainToolBarImageList = new System.Windows.Forms.ImageList();
			this.label5 = new System.Windows.Forms.Label();
			this.positionsListView = new System.Windows.Forms.ListView();
			this.columnHeader18 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader22 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader23 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader24 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader25 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader26 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader27 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader28 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader29 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader30 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader31 = new System.Windows.Forms.ColumnHeader();
			this.GraphicsPanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add( this.menuItem1 );
			this.mainMenu1.MenuItems.Add( this.menuItem2 );
			// 
			// menuItem1
			// 
			this.menuItem1.MenuItems.Add( this.menuItem6 );
			this.menuItem1.MenuItems.Add( this.menuItem7 );
			this.menuItem1.MenuItems.Add( this.menuItem4 );
			this.menuItem1.MenuItems.Add( this.menuItem5 );
			this.menuItem1.MenuItems.Add( this.m_oGraphicMenuItem );
			this.menuItem1.MenuItems.Add( this.menuItem3 );
			this.menuItem1.MenuItems.Add( this.menuItem12 );
			this.menuItem1.MenuItems.Add( this.menuItem13 );
			this.menuItem1.MenuItems.Add( this.menuItem14 );
			this.menuItem1.Text = "Меню";
			// 
			// menuItem6
			// 
			this.menuItem6.Text = "Позиции";
			this.menuItem6.Click += new System.EventHandler( this.menuItem6_Click );
			// 
			// menuItem7
			// 
			this.menuItem7.Text = "Ордера";
			this.menuItem7.Click += new System.EventHandler( this.menuItem7_Click );
			// 
			// menuItem4
			// 
			this.menuItem4.Text = "Новости";
			this.menuItem4.Click += new System.EventHandler( this.menuItem4_Click );
			// 
			// menuItem5
			// 
			this.menuItem5.Text = "Котировки";
			this.menuItem5.Click += new System.EventHandler( this.menuItem5_Click );
			// 
			// m_oGraphicMenuItem
			// 
			this.m_oGraphicMenuItem.MenuItems.Add( this.menuItem17 );
			this.m_oGraphicMenuItem.MenuItems.Add( this.menuItem19 );
			this.m_oGraphicMenuItem.Text = "Графики";
			this.m_oGraphicMenuItem.Click += new System.EventHandler( this.m_oGraphicMenuItem_Click );
			// 
			// menuItem17
			// 
			this.menuItem17.Text = "Применить";
			this.menuItem17.Click += new System.EventHandler( this.menuItem17_Click );
			// 
			// menuItem19
			// 
			this.menuItem19.Text = "Инструменты";
			// 
			// menuItem3
			// 
			this.menuItem3.MenuItems.Add( this.menuItem8 );
			this.menuItem3.MenuItems.Add( this.menuItem9 );
			this.menuItem3.MenuItems.Add( this.menuItem10 );
			this.menuItem3.MenuItems.Add( this.menuItem11 );
			this.menuItem3.MenuItems.Add( this.menuItem15 );
			this.menuItem3.Text = "Дилинг";
			// 
			// menuItem8
			// 
			this.menuItem8.Text = "Сделка";
			this.menuItem8.Click += new System.EventHandler( this.menuItem8_Click );
			// 
			// menuItem9
			// 
			this.menuItem9.Text = "Установить/Снять ордер";
			this.menuItem9.Click += new System.EventHandler( this.menuItem9_Click );
			// 
			// menuItem10
			// 
			this.menuItem10.Text = "Взаимоотменяемые ордера";
			this.menuItem10.Click += new System.EventHandler( this.menuItem10_Click );
			// 
			// menuItem11
			// 
			this.menuItem11.Text = "Ордера \"по исполнении\"";
			this.menuItem11.Click += new System.EventHandler( this.menuItem11_Click );
			// 
			// menuItem15
			// 
			this.menuItem15.Text = "Убрать исполненный/отмененный";
			this.menuItem15.Click += new System.EventHandler( this.menuItem15_Click );
			// 
			// menuItem12
			// 
			this.menuItem12.Text = "Инструменты";
			// 
			// menuItem13
			// 
			this.menuItem13.Text = "Информация";
			this.menuItem13.Click += new System.EventHandler( this.menuItem13_Click );
			// 
			// menuItem14
			// 
			this.menuItem14.Text = "Настройки";
			this.menuItem14.Click += new System.EventHandler( this.menuItem14_Click );
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "Выход";
			this.menuItem2.Click += new System.EventHandler( this.menuItem2_Click );
			// 
			// UpDownArrowsImageList
			// 
			this.UpDownArrowsImageList.ImageSize = new System.Drawing.Size( 5, 9 );
			this.UpDownArrowsImageList.Images.Clear();
			this.UpDownArrowsImageList.Images.Add( ((System.Drawing.Image)(resources.GetObject( "resource" ))) );
			this.UpDownArrowsImageList.Images.Add( ((System.Drawing.Image)(resources.GetObject( "resource1" ))) );
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.label4.Location = new System.Drawing.Point( 72, 19 );
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size( 96, 16 );
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point( 59, 3 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 69, 16 );
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.label3.Location = new System.Drawing.Point( 4, 3 );
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size( 55, 14 );
			this.label3.Text = "Депозит";
			// 
			// ordersListView
			// 
			this.ordersListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.ordersListView.Columns.Add( this.columnHeader17 );
			this.ordersListView.Columns.Add( this.columnHeader6 );
			this.ordersListView.Columns.Add( this.columnHeader7 );
			this.ordersListView.Columns.Add( this.columnHeader8 );
			this.ordersListView.Columns.Add( this.columnHeader9 );
			this.ordersListView.Columns.Add( this.columnHeader10 );
			this.ordersListView.Columns.Add( this.columnHeader12 );
			this.ordersListView.Columns.Add( this.columnHeader11 );
			this.ordersListView.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.ordersListView.FullRowSelect = true;
			this.ordersListView.LargeImageList = this.OrdersImageList;
			this.ordersListView.Location = new System.Drawing.Point( 1, 38 );
			this.ordersListView.Name = "ordersListView";
			this.ordersListView.Size = new System.Drawing.Size( 175, 142 );
			this.ordersListView.SmallImageList = this.OrdersImageList;
			this.ordersListView.TabIndex = 11;
			this.ordersListView.View = System.Windows.Forms.View.Details;
			this.ordersListView.Visible = false;
			// 
			// columnHeader17
			// 
			this.columnHeader17.Text = " ";
			this.columnHeader17.Width = 12;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Валюта";
			this.columnHeader6.Width = 46;
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "Цена";
			this.columnHeader7.Width = 45;
			// 
			// columnHeader8
			// 
			this.columnHeader8.Text = "Лот";
			this.columnHeader8.Width = 46;
			// 
			// columnHeader9
			// 
			this.columnHeader9.Text = "Статус";
			this.columnHeader9.Width = 63;
			// 
			// columnHeader10
			// 
			this.columnHeader10.Text = "Тип";
			this.columnHeader10.Width = 69;
			// 
			// columnHeader12
			// 
			this.columnHeader12.Text = "Дата";
			this.columnHeader12.Width = 57;
			// 
			// columnHeader11
			// 
			this.columnHeader11.Text = "Время";
			this.columnHeader11.Width = 56;
			// 
			// OrdersImageList
			// 
			this.OrdersImageList.ImageSize = new System.Drawing.Size( 8, 15 );
			this.OrdersImageList.Images.Clear();
			this.OrdersImageList.Images.Add( ((System.Drawing.Image)(resources.GetObject( "resource2" ))) );
			this.OrdersImageList.Images.Add( ((System.Drawing.Image)(resources.GetObject( "resource3" ))) );
			this.OrdersImageList.Images.Add( ((System.Drawing.Image)(resources.GetObject( "resource4" ))) );
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point( 3, 20 );
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size( 58, 15 );
			this.label2.Text = "Ордера";
			this.label2.Visible = false;
			// 
			// newsListView
			// 
			this.newsListView.Columns.Add( this.columnHeader21 );
			this.newsListView.Columns.Add( this.columnHeader20 );
			this.newsListView.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.newsListView.FullRowSelect = true;
			this.newsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.newsListView.Location = new System.Drawing.Point( 0, 38 );
			this.newsListView.Name = "newsListView";
			this.newsListView.Size = new System.Drawing.Size( 176, 142 );
			this.newsListView.TabIndex = 13;
			this.newsListView.View = System.Windows.Forms.View.Details;
			this.newsListView.Visible = false;
			this.newsListView.ItemActivate += new System.EventHandler( this.OnNewsListItemCheck );
			// 
			// columnHeader21
			// 
				this.columnHeader21.Text = "";
			this.columnHeader21.Width = 45;
			// 
			// columnHeader20
			// 
				this.columnHeader20.Text = "";
			this.columnHeader20.Width = 800;
			// 
			// ticksListView
			// 
			
			
			this.ticksListView.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.ticksListView.FullRowSelect = true;
			this.ticksListView.LargeImageList = this.UpDownArrowsImageList;
			this.ticksListView.Location = new System.Drawing.Point( 0, 38 );
			this.ticksListView.Name = "ticksListView";
			this.ticksListView.Size = new System.Drawing.Size( 176, 142 );
			this.ticksListView.SmallImageList = this.UpDownArrowsImageList;
			this.ticksListView.TabIndex = 14;
			this.ticksListView.View = System.Windows.Forms.View.Details;
			this.ticksListView.Visible = false;
			// 
			// columnHeader19
			// 
			this.columnHeader19.Text = "";
			this.columnHeader19.Width = 10;
			// 
			// columnHeader13
			// 
				this.columnHeader13.Text = "Валюта";
			this.columnHeader13.Width = 46;
			// 
			// columnHeader14
			// 
				this.columnHeader14.Text = "Время";
			this.columnHeader14.Width = 48;
			// 
			// columnHeader15
			// 
				this.columnHeader15.Text = "Bid/Last";
			this.columnHeader15.Width = 42;
			// 
			// columnHeader16
			// 
				this.columnHeader16.Text = "Ask";
			this.columnHeader16.Width = 42;
			// 
			// m_oResetTicksListViewColorsTimer
			// 
			this.m_oResetTicksListViewColorsTimer.Tick += new System.EventHandler( this.ResetTicksListViewColorsCallback );
			// 
			// label6
			// 
			this.label6.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label6.Location = new System.Drawing.Point( 4, 20 );
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size( 76, 15 );
			this.label6.Text = "Котировки";
			// 
			// label7
			// 
			this.label7.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label7.Location = new System.Drawing.Point( 4, 20 );
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size( 62, 15 );
			this.label7.Text = "Новости";
			// 
			// MainToolBarImageList
			// 
			this.MainToolBarImageList.Images.Clear();
			this.MainToolBarImageList.Images.Add( ((System.Drawing.Image)(resources.GetObject( "resource5" ))) );
			this.MainToolBarImageList.Images.Add( ((System.Drawing.Image)(resources.GetObject( "resource6" ))) );
			this.MainToolBarImageList.Images.Add( ((System.Drawing.Image)(resources.GetObject( "resource7" ))) );
			this.MainToolBarImageList.Images.Add( ((System.Drawing.Image)(resources.GetObject( "resource8" ))) );
			this.MainToolBarImageList.Images.Add( ((System.Drawing.Image)(resources.GetObject( "resource9" ))) );
			this.MainToolBarImageList.Images.Add( ((System.Drawing.Image)(resources.GetObject( "resource10" ))) );
			this.MainToolBarImageList.Images.Add( ((System.Drawing.Image)(resources.GetObject( "resource11" ))) );
			this.MainToolBarImageList.Images.Add( ((System.Drawing.Image)(resources.GetObject( "resource12" ))) );
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label5.Location = new System.Drawing.Point( 3, 20 );
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size( 68, 15 );
			this.label5.Text = "Позиции";
			// 
			// positionsListView
			// 
			this.positionsListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.positionsListView.Columns.Add( this.columnHeader18 );
			this.positionsListView.Columns.Add( this.columnHeader1 );
			this.positionsListView.Columns.Add( this.columnHeader2 );
			this.positionsListView.Columns.Add( this.columnHeader3 );
			this.positionsListView.Columns.Add( this.columnHeader4 );
			this.positionsListView.Columns.Add( this.columnHeader22 );
			this.positionsListView.Columns.Add( this.columnHeader5 );
			this.positionsListView.Columns.Add( this.columnHeader23 );
			this.positionsListView.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.positionsListView.FullRowSelect = true;
			this.positionsListView.LargeImageList = this.UpDownArrowsImageList;
			this.positionsListView.Location = new System.Drawing.Point( 0, 38 );
			this.positionsListView.Name = "positionsListView";
			this.positionsListView.Size = new System.Drawing.Size( 176, 142 );
			this.positionsListView.SmallImageList = this.UpDownArrowsImageList;
			this.positionsListView.TabIndex = 15;
			this.positionsListView.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader18
			// 
			this.columnHeader18.Text = "";
			this.columnHeader18.Width = 10;
			// 
			// columnHeader1
			// 
				this.columnHeader1.Text = "Валюта";
			this.columnHeader1.Width = 52;
			// 
			// columnHeader2
			// 
				this.columnHeader2.Text = "Лот";
			this.columnHeader2.Width = 45;
			// 
			// columnHeader3
			// 
				this.columnHeader3.Text = "Прибыль";
			this.columnHeader3.Width = 48;
			// 
			// columnHeader4
			// 
				this.columnHeader4.Text = "В пунктах";
			this.columnHeader4.Width = 29;
			// 
			// columnHeader22
			// 
				this.columnHeader22.Text = "Цена";
			this.columnHeader22.Width = 53;
			// 
			// columnHeader5
			// 
				this.columnHeader5.Text = "Открытие";
			this.columnHeader5.Width = 53;
			// 
			// columnHeader23
			// 
				this.columnHeader23.Text = "Полная прибыль";
			this.columnHeader23.Width = 100;
			// 
			// columnHeader24
			// 
			this.columnHeader24.Text = "ColumnHeader";
			// 
			// columnHeader25
			// 
			this.columnHeader25.Text = "ColumnHeader";
			// 
			// columnHeader26
			// 
			this.columnHeader26.Text = "ColumnHeader";
			// 
			// columnHeader27
			// 
			this.columnHeader27.Text = "ColumnHeader";
			// 
			// columnHeader28
			// 
			this.columnHeader28.Text = "ColumnHeader";
			// 
			// columnHeader29
			// 
			this.columnHeader29.Text = "ColumnHeader";
			// 
			// columnHeader30
			// 
			this.columnHeader30.Text = "ColumnHeader";
			// 
			// columnHeader31
			// 
			this.columnHeader31.Text = "ColumnHeader";
			// 
			// GraphicsPanel
			// 
			this.GraphicsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.GraphicsPanel.Location = new System.Drawing.Point( 0, 0 );
			this.GraphicsPanel.Name = "GraphicsPanel";
			this.GraphicsPanel.Size = new System.Drawing.Size( 176, 180 );
			this.GraphicsPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnGraphicsPanelPaint);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size( 176, 180 );
			this.Controls.Add( this.GraphicsPanel );
			this.Controls.Add( this.positionsListView );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.label3 );
			this.Controls.Add( this.label4 );
			this.Controls.Add( this.ticksListView );
			this.Controls.Add( this.newsListView );
			this.Controls.Add( this.ordersListView );
			this.Controls.Add( this.label5 );
			this.Controls.Add( this.label2 );
			this.Controls.Add( this.label7 );
			this.Controls.Add( this.label6 );
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "MainForm";
			this.Text = "BrameRo";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.ResumeLayout( false );

		}
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ListView ordersListView;
		private System.Windows.Forms.ColumnHeader columnHeader17;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ColumnHeader columnHeader7;
		private System.Windows.Forms.ColumnHeader columnHeader8;
		private System.Windows.Forms.ColumnHeader columnHeader9;
		private System.Windows.Forms.ColumnHeader columnHeader10;
		private System.Windows.Forms.ColumnHeader columnHeader12;
		private System.Windows.Forms.ColumnHeader columnHeader11;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListView newsListView;
		private System.Windows.Forms.ColumnHeader columnHeader21;
		private System.Windows.Forms.ColumnHeader columnHeader20;
		private System.Windows.Forms.ListView ticksListView;
		private System.Windows.Forms.ColumnHeader columnHeader19;
		private System.Windows.Forms.ColumnHeader columnHeader13;
		private System.Windows.Forms.ColumnHeader columnHeader14;
		private System.Windows.Forms.ColumnHeader columnHeader15;
		private System.Windows.Forms.ColumnHeader columnHeader16;
		private System.Windows.Forms.Timer m_oResetTicksListViewColorsTimer;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ImageList MainToolBarImageList;
		private System.Windows.Forms.ImageList OrdersImageList;
		private System.Windows.Forms.ImageList UpDownArrowsImageList;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem menuItem14;
		private System.Windows.Forms.MenuItem menuItem15;
		private System.Windows.Forms.ListView positionsListView;
		private System.Windows.Forms.ColumnHeader columnHeader18;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader22;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader23;
		private System.Windows.Forms.ColumnHeader columnHeader24;
		private System.Windows.Forms.ColumnHeader columnHeader25;
		private System.Windows.Forms.ColumnHeader columnHeader26;
		private System.Windows.Forms.ColumnHeader columnHeader27;
		private System.Windows.Forms.ColumnHeader columnHeader28;
		private System.Windows.Forms.ColumnHeader columnHeader29;
		private System.Windows.Forms.ColumnHeader columnHeader30;
		private System.Windows.Forms.ColumnHeader columnHeader31;
		private System.Windows.Forms.MenuItem menuItem17;
        private System.Windows.Forms.Panel GraphicsPanel;
        public System.Windows.Forms.MenuItem menuItem19;
	}
}
