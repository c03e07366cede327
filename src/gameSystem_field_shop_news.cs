using UnityEngine;

// Shop lists, treasure boxes met in battle, the news window on the title screen and the world
// map view.
public partial class gameSystem
{
	//--------------------------------
	// ショップリスト作成
	//--------------------------------

	/// <summary>
	/// Opens shop number shop (1-based: 1 buy, 2 sell, 3 ring upgrade, 4 ring making,
	/// 5 coin exchange, ... 9 the point shop) and builds its rows: shop_item_list,
	/// shop_price_list, shop_buy_num_list and the names in menu_one_page_data, mnuMax rows.
	/// Buy and exchange shops sell goods list par of shop_goods_tbl (the shop event's first
	/// parameter, 0 for a message's shop).
	/// </summary>
	private void shop_menu_make(GameLib app, int shop, int par)
	{
		int i;
		// Writing 0 to the shop variable closes the shop; there is no list to make.
		if (shop <= 0)
		{
			return;
		}
		app.shop_mode = (sbyte)(shop - 1);
		if (app.shop_mode != 8)
		{
			app.scr_hensu[301] = (short)shop;
		}
		app.mnuMax = 0;
		app.menu_csr = 0;
		app.menu_idx_start = 0;
		app.shop_sel_flg = 0;
		app.shop_sel_wait = 0;
		app.shop_all_price = 0;
		switch (app.shop_mode)
		{
		case 1:
			// 売却: everything in the bag at half price; unsellable rows cost -1.
			for (i = 0; i < 302; i++)
			{
				if (app.scr_flg[590 + i] != 0)
				{
					shop_row_add(app, i, (item_price_tbl[i] >= 0) ? item_price_tbl[i] / 2 : -1);
				}
			}
			for (i = 0; i < 32; i++)
			{
				if (app.scr_flg[530 + i] != 0)
				{
					int no = i + 302;
					shop_row_add(app, no, (item_price_tbl[no] >= 0) ? item_price_tbl[no] / 2 : -1);
				}
			}
			break;
		case 2:
			// 強化: the rings held (251..259); only those below 257 can be raised.
			for (i = 251; i < 260; i++)
			{
				if (app.scr_flg[590 + i] != 0)
				{
					shop_row_add(app, i, (i < 257) ? 1 : -1);
				}
			}
			break;
		case 3:
			// 生成: the rings that can be made from clear rings.
			for (i = 251; i < 257; i++)
			{
				shop_row_add(app, i, 1);
			}
			break;
		case 8:
			// The point shop: rows of kakin_item_para (item, price); have_item_list keeps what is
			// already held of each, which the buy step measures its room by.
			for (i = 0; i < kakin_item_para.GetLength(0) && i < app.shop_item_list.Length; i++)
			{
				shop_row_add(app, kakin_item_para[i, 0], kakin_item_para[i, 1]);
				app.have_item_list[i] = (short)get_have_item_num(app, (short)kakin_item_para[i, 0], 0);
			}
			break;
		default:
			// The goods of list par of shop_goods_tbl.
			if (par >= 0 && par < shop_goods_tbl.Length)
			{
				foreach (short no in shop_goods_tbl[par])
				{
					shop_row_add(app, no, item_price_tbl[no]);
				}
			}
			break;
		}
	}

	// The goods lists of the buy shops: herb, potion, antidote; sword, spear, leather armour, shield.
	public static readonly short[][] shop_goods_tbl = {
		new short[] { 0, 1, 21 },
		new short[] { 70, 71, 190, 191 },
	};

	private void shop_row_add(GameLib app, int no, int price)
	{
		if (app.mnuMax >= app.shop_item_list.Length)
		{
			return;
		}
		app.shop_item_list[app.mnuMax] = (short)no;
		app.menu_one_page_data[app.mnuMax] = japan ? item_nam_tbl[no] : e_item_nam_tbl[no];
		app.shop_price_list[app.mnuMax] = price;
		app.shop_buy_num_list[app.mnuMax] = 0;
		app.mnuMax++;
	}

	//--------------------------------
	// 宝箱
	//--------------------------------

	/// <summary>
	/// A treasure box (enemy number below 144) joins battle jobn: its content is chosen from the
	/// box's data, the rare item (column 14) one time in ten, else the common one (column
	/// KEY_DIR_1). -1 means an empty box.
	/// </summary>
	private void get_kibako_item_set(GameLib app, int jobn)
	{
		int item = app.monster_dat_tbl[jobn][KEY_DIR_1];
		int rare = app.monster_dat_tbl[jobn][14];
		if (rare != -1 && (item == -1 || srnd(app) % 100 < 10))
		{
			item = rare;
		}
		app.takara_item_idx = (short)item;
		app.takara_item_idx_kp = (short)item;
		app.kibako_set_flg = true;
	}

	/// <summary>
	/// The box fighter idx has been opened: its content goes to the battle's item list (mode
	/// 0) or straight into the bag (any other mode).
	/// </summary>
	private void get_takara_set(GameLib app, int idx, int mode)
	{
		int item = app.takara_item_idx;
		if (!app.kibako_set_flg || item < 0)
		{
			return;
		}
		if (mode == 0)
		{
			if (app.get_item_cnt < KEY_DIR_0)
			{
				app.getItem[app.get_item_cnt++] = (short)item;
			}
		}
		else
		{
			app.item_chk_cnt = 1;
			item_chk(app, item, 1);
		}
		app.takara_item_idx = -1;
	}

	//--------------------------------
	// お知らせウインドウ（タイトル）
	//--------------------------------

	// Lines of the news text (resource "news"), and whether the window is open.
	string[] news_lines;
	int news_win_flg;

	/// <summary>
	/// Reads the news text once at start-up; without the resource the window stays shut.
	/// </summary>
	private void news_window_init()
	{
		news_lines = null;
		news_win_flg = 0;
		TextAsset txt = (TextAsset)Resources.Load("news");
		if (txt != null && !string.IsNullOrEmpty(txt.text))
		{
			news_lines = txt.text.Replace("\r", "").Split('\n');
			news_win_flg = 1;
		}
	}

	/// <summary>
	/// Draws the open news window on the title screen, up to four lines.
	/// </summary>
	private void news_window_ctrl()
	{
		if (news_win_flg == 0 || news_lines == null)
		{
			return;
		}
		GameLib app = gameLibWork;
		window_draw3(app, 180, 230, 600, 140, 8);
		setFont(0, KEY_DIR_12);
		__setColor(app, 0xFFFFFF);
		for (int i = 0; i < news_lines.Length && i < 4; i++)
		{
			_drawString(news_lines[i], 200, 244 + i * 30);
		}
	}

	/// <summary>
	/// Shuts the news window when the title is left.
	/// </summary>
	private void news_window_release()
	{
		news_win_flg = 0;
	}

	//--------------------------------
	// ワールドマップ表示
	//--------------------------------

	/// <summary>
	/// Loads the world map picture for the map view (as the warp map does) and sets its scale.
	/// </summary>
	private void world_map_show_init(GameLib app)
	{
		image_ptn_set_name(app, "set", 1, null, -1, 11, KEY_ALL_WORK_IDX);
		app.map_scale_f = 1;
		app.map_scale_f2 = 0.052287582f;
	}

	/// <summary>
	/// Draws the world map view: the map fading in over three frames (genCnt), the visited
	/// towns with their names, the last area left and the player's place.
	/// </summary>
	private void world_map_show(GameLib app)
	{
		int x0, y0, idx, ptn;
		int per = 100;
		int back = 178;
		if (app.genCnt < 3)
		{
			per = (app.genCnt + 1) * 30;
			back = 255 * per / 100;
			app.genCnt++;
		}
		fillRectRGB(0, 0, 960, 640, (back & 255) << 24, 0, 1);
		SprReqSubF(shared_data.all_img[1], 160, 0, -1, -1, -1, -1, 0, 0, app.map_scale_f, app.map_scale_f, 0, -1, 0, per, 100);
		setFont(0, KEY_DIR_12);
		__setColor(app, 0xFFFFFF);
		setHutiColor(app, 0);
		for (idx = 0; idx < world_point_tbl.Length; idx++)
		{
			if (sint_bit_get(app, app.scr_hensu, 312, 3, idx + 1) == 0 || world_point_tbl[idx][0] < 0 || world_point_tbl[idx][1] < 0)
			{
				continue;
			}
			x0 = (int)(world_point_tbl[idx][0] * app.map_scale_f) + 160;
			y0 = (int)(world_point_tbl[idx][1] * app.map_scale_f);
			ptn = point_col_tb[world_point_tbl[idx][2]];
			draw_ptn(app, ptn, x0 - get_ptn_width(app, ptn) / 2, y0 - get_ptn_height(app, ptn) / 2);
			if (world_point_tbl[idx][3] != 0)
			{
				if (japan)
					drawString_sub(app, mini_map_str[idx], x0 + world_point_str_pos_tbl[idx, 0], y0 + world_point_str_pos_tbl[idx, 1], 5);
				else
					drawString_sub(app, e_mini_map_str[idx], x0 + e_world_point_str_pos_tbl[idx, 0], y0 + e_world_point_str_pos_tbl[idx, 1], 5);
			}
		}
		if (app.scr_hensu[258] >= 0 && app.scr_hensu[258] < world_point_tbl.Length)
		{
			x0 = (int)(world_point_tbl[app.scr_hensu[258]][0] * app.map_scale_f) + 160;
			y0 = (int)(world_point_tbl[app.scr_hensu[258]][1] * app.map_scale_f);
			ptn = 212 + (app.sysTim / 3) % 3;
			draw_ptn(app, ptn, x0 - get_ptn_width(app, ptn) / 2, y0 - get_ptn_height(app, ptn) / 2);
		}
		x0 = (short)((app.scr_hensu[251] - 600) * app.map_scale_f2) + 160;
		y0 = (short)((app.scr_hensu[252] - 600) * app.map_scale_f2);
		draw_ptn(app, 210, x0 - get_ptn_width(app, 210) / 2, y0 - get_ptn_height(app, 210) / 2);
	}
}
