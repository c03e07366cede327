/*
 * Runs the shop screen one frame at a time. select_shop_item reads this frame's triggers and touch
 * keys, then moves a list cursor or a per-row quantity menu. It settles purchases, sales and
 * exchanges against counters held in app and shared_data. All state lives in app fields such as
 * shop_sel_flg, shop_mode, menu_csr, menu_idx_start, selMnu, selAsk, shop_buy_num_list and
 * shop_all_price, so each call carries on from where the last frame left off. menu_page_up and
 * menu_page_down wrap the list by whole pages, menu_proc runs a simpler one-page list that returns
 * the chosen index, and non_jaaku_mon_chk tests a battle enemy against a fixed id list.
 */
using UnityEngine;

public partial class gameSystem
{
	//--------------------------------
	// 店画面処理
	//--------------------------------
	private void select_shop_item(GameLib app, int mode)
	{
		// shop_sel_flg picks the state. 0 is the item list, 9 and 3 are a two-choice prompt held
		// in selAsk, and other values below 11 are a six-entry quantity menu held in selMnu.
		// Values of 11 and up only wait for a trigger that returns to the list. The selMnu entries
		// are: 0 takes off ten, 1 takes off one, 2 adds one, 3 adds ten, 4 closes and discards, 5
		// closes and settles.
		int  i;
		int tmp = 0;

		int menu_len = 3;

		// right_flg is the step a quantity change uses. It is 1 normally; in shop_mode 8 it is a
		// per-row amount worked out below.
		int right_flg = 0;
		// bonus marks a tap on the choice that is already selected. Later branches treat it like a
		// confirm press, so tapping the same entry twice confirms it.
		int bonus = 0;
		
		// 描画設定
		app.cptDrw |= (1<<12);
		
		// While a dialog is open, such as the cannot-sell message, all input is ignored.
		if(shared_data.dialogFlg == 0)
		{
			// キー移動
			if( (app.joyCnt & 0x000004C9L) == 0 )
			{
				// Touch keys are read only when none of the joyCnt bits in mask 0x4C9 are held,
				// and each state reads its own trigger mask.
				if(app.shop_sel_flg == 0 )
				{
					if((shared_data.joyTrg & 0x1FFFFF000L) != 0 )
					{
						// The tapped key index is relative to the page, so menu_idx_start is added
						// to it. A tap on a new row moves the cursor with a sound. A tap on the
						// current row confirms, provided the list is not empty.
						tmp = app.menu_idx_start + get_sc_key_idx(shared_data.joyTrg & 0x1FFFFF000L);
						if(app.menu_csr != tmp)
						{
							snd_req_sub(app,15,1);
							app.menu_csr = tmp;
						}
						else if(app.mnuMax > 0 )
						{
							bonus = 1;
						}
					}
					else if((shared_data.joyTrg & _KEY_DIR_SC_UP) != 0 )
					{
						snd_req_sub(app,KEY_DIR_3,1);
						
						// Paging moves both the page start and the cursor by the page size, so the
						// cursor keeps its position within the page.
						menu_page_up(ref app.menu_idx_start, ref app.menu_csr, app.mnuMax, KEY_DIR_9);
					}
					else if((shared_data.joyTrg & _KEY_DIR_SC_DN) != 0 )
					{
						snd_req_sub(app,KEY_DIR_3,1);
						
						menu_page_down(ref app.menu_idx_start, ref app.menu_csr, app.mnuMax, KEY_DIR_9);
					}
				}
				else if (app.shop_sel_flg == 9 || app.shop_sel_flg == 3)
				{
					// Prompt states read a narrower mask that gives two choices, and sel_ctrl_init
					// is told there are 2 entries.
					if((shared_data.joyTrg & 0x00003000L) != 0 )
					{
						tmp = get_sc_key_idx(shared_data.joyTrg & 0x00003000L);
						
						if(app.selAsk != tmp)
						{
							app.selAsk = tmp;
							sel_ctrl_init(app, 1, app.selAsk, 2);
							
							// With touch_mode on, tapping a new choice confirms it at once instead
							// of only moving to it.
							if (touch_mode == 0)
								snd_req_sub(app, 15, 1);
							else
								bonus = 1;
						}
						else
						{
							bonus = 1;
						}
					}
				}
				else
				{
					// Quantity-menu states read six choices into selMnu.
					if ((shared_data.joyTrg & 0x0003F000L) != 0 )
					{
						tmp = get_sc_key_idx(shared_data.joyTrg & 0x0003F000L);
						
						if(app.selMnu != tmp)
						{
							app.selMnu = tmp;
							sel_ctrl_init(app, 1, app.selMnu, 6);
							
							if (touch_mode == 0)
								snd_req_sub(app, 15, 1);
							else
								bonus = 1;
						}
						else
						{
							bonus = 1;
						}
					}
				}
			}
			
			// The soft key backs out. From the list it leaves the shop; from any sub-state below
			// 11 it cancels back to the list.
			if( (shared_data.joyTrg & _KEY_DIR_SOFT1) != 0 )
			{
				if(app.shop_sel_flg < 11 )
				{
					if(app.shop_sel_flg == 0 )
					{
						// Mode 8 leaves by setting selItm and sftKeyChg. sftKeyChg becomes 3 only
						// when kakin_hensu slot 0 still equals keep_kakin_point, and selMnu is set
						// to 9 when kakin_shop_flg is set.
						if(app.shop_mode == 8)
						{
							app.selItm = 1;
							
							app.sftKeyChg = 0;
							if (app.keep_kakin_point == sint_get(app, app.kakin_hensu, 0))
							{
								app.sftKeyChg = 3;
							}
							if (app.kakin_shop_flg != 0)
							{
								app.selMnu = 9;
							}
						}
						else
						{
							// Other modes leave by writing script variables. scr_hensu[276] equal
							// to 3 takes its own path; modes 2 to 7 take a second path, and all
							// remaining modes take a third that also sets shop_sel_wait.
							if(app.scr_hensu[276] == 3)
							{
								app.scr_hensu[301] = 0;
								app.scr_hensu[276] = 1;
								shared_data.not_flip_cnt = 1;
							}
							else
							{
								if(app.shop_mode == 4 || app.shop_mode == 5 || app.shop_mode == 6 || app.shop_mode == 7 || app.shop_mode == 3 || app.shop_mode == 2)
								{
									app.scr_hensu[3] = KEY_DIR_20;
									app.scr_hensu[0] = 1;
									shared_data.not_flip_cnt = 3;
								}
								else
								{
									app.scr_hensu[3] = KEY_DIR_13;
									app.scr_hensu[0] = 1;
									shared_data.not_flip_cnt = 3;
									app.shop_sel_wait = 3;
								}
							}
						}
						app.map_rewrite_flg = 1;
						
						app.cptDrw &= (~(1<<12));
					}
					else
					{
						// Cancel discards only the current row's count and the running total, both
						// of which are set fresh the next time a row is opened.
						app.shop_sel_flg = 0;
						app.shop_buy_num_list[app.menu_csr] = 0;
						app.shop_all_price = 0;
					}
				}
			}
			else
			{
				right_flg = 1;
				
				// In mode 8 the step is 7 minus have_item_list for the first 11 rows and 100 minus
				// it after that. For example, have_item_list 4 on row 2 gives a step of 3.
				if (app.shop_mode == 8)
				{
					if (app.menu_csr < 11)
					{
						right_flg = 7 - app.have_item_list[app.menu_csr];
					}
					else
					{
						right_flg = 100 - app.have_item_list[app.menu_csr];
					}
				}
				
				// Sub-states below 11 take confirm or cursor input; states of 11 and up only wait
				// for a trigger in mask 0x1400.
				if(app.shop_sel_flg != 0)
				{
					if(app.shop_sel_flg < 11)
					{
						if( ((shared_data.joyTrg & _KEY_DIR_SELECT) != 0)||(bonus!= 0) )
						{
							if (app.shop_sel_flg == 9 || app.shop_sel_flg == 3)
							{
								snd_req_sub(app,KEY_DIR_4,1);
								
								// On a prompt, selAsk 0 accepts and any other value returns to the
								// list. In mode 9, item 250 is passed to item_chk with 0 and the
								// chosen item with 1. After that, shop_all_price holds the item id
								// rather than a price.
								if(app.selAsk == 0)
								{
									if(app.shop_sel_flg == 9)
									{
										//購入
										item_chk(app,250,0);
										
										item_chk(app,app.shop_item_list[app.menu_csr],1);
										
										
										// 暫定
										app.shop_all_price = app.shop_item_list[app.menu_csr];
										app.shop_sel_flg = KEY_DIR_7;
									}
									else
									{
										//預け入れ
										item_chk(app,313,0);
										
										
										// 預け入れる場合はの元を減らす
										item_chk(app,app.shop_item_list[app.menu_csr],0);
										
										// 預け入れる場合は銀行に数を増やす
										item_chk(app,app.shop_item_list[app.menu_csr] + 3,1);
										
										// 暫定
										app.shop_all_price = app.shop_item_list[app.menu_csr] + 3;
										
										// 預かる
										app.mnuMax = 0;
										// After a deposit, the list is rebuilt from ids 251 to 259
										// whose scr_flg[590 + id] is set. Ids below 257 get price
										// 1 and the rest get -1, and the mode 2 entry check only
										// accepts rows below 257.
										for(i = 251;i < 260 ; i++)
										{
											if(app.scr_flg[590 + i] != 0)
											{
												if(japan)
												{
													app.menu_one_page_data[app.mnuMax] = item_nam_tbl[i];
												}
												else
												{
													app.menu_one_page_data[app.mnuMax] = e_item_nam_tbl[i];
												}
												app.shop_item_list[app.mnuMax] = (short)i;
												if(i < 257)
													app.shop_price_list[app.mnuMax] = 1;
												else
													app.shop_price_list[app.mnuMax] = -1;
												app.shop_buy_num_list[app.mnuMax] = 0;
												app.mnuMax++;
											}
										}
										app.shop_sel_flg = KEY_DIR_1;
									}
								}
								else
								{
									app.shop_sel_flg = 0;
								}
							}
							else
							{
								// Entries 4 and 5 close the quantity menu; 5 settles the order and
								// 4 discards it.
								if(app.selMnu >= 4)
								{
									snd_req_sub(app,KEY_DIR_4,1);
									
									app.shop_sel_flg = 0;
									if(app.selMnu == 5)
									{
										if(app.shop_mode == 0 || app.shop_mode == 4 || app.shop_mode == 8)
										{
											// A buy spends the total: it settles as a negative amount.
											app.shop_all_price = -app.shop_all_price;
										}
										
										// Each row with a positive count is applied through
										// item_chk with item_chk_cnt set to that count. The flag
										// is 1 in modes 0, 4, 6 and 8 and 0 in modes 1, 5 and 7.
										// Counts are zeroed as they are applied, so no row is
										// applied twice.
										for(i = 0;i < app.mnuMax;i++)
										{
											if( app.shop_buy_num_list[i] > 0 )
											{
												if(app.shop_mode == 0 || app.shop_mode == 4 || app.shop_mode == 6 || app.shop_mode == 8)
												{
													app.item_chk_cnt = app.shop_buy_num_list[i];
													item_chk(app,app.shop_item_list[i],1);
												}
												else if(app.shop_mode == 1 || app.shop_mode == 5 || app.shop_mode == 7)
												{
													app.item_chk_cnt = app.shop_buy_num_list[i];
													item_chk(app,app.shop_item_list[i],0);
												}
												app.shop_buy_num_list[i] = 0;
											}
										}
										
										// Modes outside 4 to 8 settle the signed total through
										// hen_gold_add. For example, buying 3 at 40 in mode 0
										// passes -120, and selling in mode 1 passes the positive
										// sale total.
										if(app.shop_mode != 4 && app.shop_mode != 5 && app.shop_mode != 6 && app.shop_mode != 7 && app.shop_mode != 8)
										{
											hen_gold_add(app,app.shop_all_price);
										}
										else if (app.shop_mode == 4 || app.shop_mode == 6 )
										{
											// Modes 4 and 6 settle against scr_hensu[255]. When
											// the total is negative, its size is also added to
											// sint slot 1007, which is capped at 99999999.
											app.scr_hensu[255] += (short)app.shop_all_price;
											if (app.shop_all_price < 0)
											{
												sint_add(app, app.scr_hensu, 1007, (int)app.shop_all_price * -1);
												if (sint_get(app, app.scr_hensu, 1007) > 99999999)
												{
													sint_set(app, app.scr_hensu, 1007, 99999999);
												}
											}
										}
										else if (app.shop_mode == 8)
										{
											// Mode 8 adds the signed total to kakin_hensu slot 0.
											sint_add(app, app.kakin_hensu, 0, (int)app.shop_all_price);
										}
										
										app.shop_all_price = 0;
										
										if(app.shop_mode == 0)
										{
										}
										else if(app.shop_mode == 1)
										{
											// After a sale, the list is rebuilt from what is still
											// held, so sold-out rows drop out. The sale price is
											// half the table price by integer division (151 gives
											// 75), and a negative table price becomes -1, which
											// blocks selling.
											have_item_list_reset(app);
											
											//--------------------------------
											app.mnuMax = 0;
											for(i = 0;i < 302;i++)
											{
												if(app.scr_flg[590 + i] != 0)
												{
													if(japan)
													{
														app.menu_one_page_data[app.mnuMax] = item_nam_tbl[i];
													}
													else
													{
														app.menu_one_page_data[app.mnuMax] = e_item_nam_tbl[i];
													}
													app.shop_item_list[app.mnuMax] = (short)i;
													if(item_price_tbl[i] >= 0)
														app.shop_price_list[app.mnuMax] = item_price_tbl[i] / 2;
													else
														app.shop_price_list[app.mnuMax] = -1;
													app.shop_buy_num_list[app.mnuMax] = 0;
													app.mnuMax++;
												}
											}
											// A second block of 32 ids, 302 to 333, is read from
											// scr_flg[530 + i] and appended after the first block.
											for(i = 0;i < 32;i++)
											{
												if(app.scr_flg[530 + i] != 0)
												{
													app.shop_item_list[app.mnuMax] = (short)(i + 302);
													if(japan)
													{
														app.menu_one_page_data[app.mnuMax] = item_nam_tbl[app.shop_item_list[app.mnuMax]];
													}
													else
													{
														app.menu_one_page_data[app.mnuMax] = e_item_nam_tbl[app.shop_item_list[app.mnuMax]];
													}
													if(item_price_tbl[app.shop_item_list[app.mnuMax]] >= 0)
														app.shop_price_list[app.mnuMax] = item_price_tbl[app.shop_item_list[app.mnuMax]] / 2;
													else
														app.shop_price_list[app.mnuMax] = -1;
													app.shop_buy_num_list[app.mnuMax] = 0;
													app.mnuMax++;
												}
											}
											// The page start and cursor are pulled back into the
											// shorter list. With page size P and 2P rows left, a
											// start of 2P becomes P and the cursor moves up one.
											// The loop then keeps menu_csr below mnuMax.
											if(app.mnuMax <= KEY_DIR_9)
											{
												app.menu_idx_start = 0;
											}
											else if(app.menu_idx_start + KEY_DIR_9 > app.mnuMax)
											{
												app.menu_idx_start = (app.mnuMax / KEY_DIR_9) * KEY_DIR_9;
												if(app.menu_idx_start == app.mnuMax)
												{
													app.menu_idx_start -= KEY_DIR_9;
													app.menu_csr--;
												}
											}
											while(app.mnuMax > 0 && app.menu_csr >= app.mnuMax)
											{
												app.menu_csr--;
											}
										}
										
									}
									else
									{
										// Entry 4 drops this row's count and the total without
										// settling anything.
										app.shop_buy_num_list[app.menu_csr] = 0;
										app.shop_all_price = 0;
									}
								}
								else if(app.selMnu == 1 || app.selMnu == 0)
								{
									// Mode 8 steps down by right_flg while the count is above 1,
									// and moves to entry 5 once the count is at or below
									// right_flg.
									if(app.shop_mode == 8)
									{
										if(app.shop_buy_num_list[app.menu_csr] > 1)
										{
											snd_req_sub(app, 15, 1);
											app.shop_buy_num_list[app.menu_csr] -= (sbyte)right_flg;
											app.shop_all_price -= app.shop_price_list[app.menu_csr];
										}
										if (app.selMnu == 1)
										{
											if (app.shop_buy_num_list[app.menu_csr] <= right_flg)
											{
												app.selMnu = 5;
											}
										}
									}
									else
									{
										// Entry 0 tries ten single decrements and entry 1 tries
										// one. The count never drops below 1, and the sound plays
										// only on the first step.
										tmp = 1;
										if(app.selMnu == 0)
											tmp = 10;
										for(i = 0;i < tmp;i++)
										{
											if(app.shop_buy_num_list[app.menu_csr] > 1)
											{
												if(i == 0)
													snd_req_sub(app, 15, 1);
												
												app.shop_buy_num_list[app.menu_csr]		-= 1;
												app.shop_all_price						-= app.shop_price_list[app.menu_csr];
											}
											else
											{
												break;
											}
										}
										// The cursor then moves off entries that can no longer
										// act: from 0 to 1 when the count is under 11, and from 1
										// to 5 when the count is 1. For example, 15 minus ten
										// gives 5, so selMnu becomes 1.
										if(app.selMnu == 0)
										{
											if( app.shop_buy_num_list[app.menu_csr] < (1 + 10) )
											{
												app.selMnu = 1;
											}
										}
										if(app.selMnu == 1)
										{
											if( app.shop_buy_num_list[app.menu_csr] <= 1 )
											{
												app.selMnu = 5;
											}
										}
									}
									
									sel_ctrl_init(app, 1, app.selMnu, 6);
								}
								else if(app.selMnu == 2 || app.selMnu == 3)
								{
									// 10個処理は
									// 所持数を超えない方向で超えて切り捨て 
									// 価格では超えない方向で超えて切り捨て
									
									tmp = 1;
									// Entry 3 adds up to ten units and entry 2 adds one. The loop
									// stops at the first unit that fails, so a ten-step can add
									// fewer than ten.
									if(app.selMnu == 3)
										tmp = 10;
									if(app.shop_mode == 0)
									{
										for(i = 0;i < tmp;i++)
										{
											// Mode 0 adds a unit only while three things hold: the
											// price is not negative, sint_cmp on scr_hensu slot
											// 308 accepts the new total, and held plus ordered
											// stays below 99. With 95 held, the count stops at 4,
											// making 99 in all.
											if(	app.shop_price_list[app.menu_csr] >= 0 &&
												sint_cmp(app, app.scr_hensu, 308, app.shop_all_price + app.shop_price_list[app.menu_csr])  >= 0	&&
												get_have_item_num(app,app.shop_item_list[app.menu_csr],0) + app.shop_buy_num_list[app.menu_csr] < 99 )
											{
												if(i == 0)
													snd_req_sub(app, 15, 1);
												app.shop_buy_num_list[app.menu_csr]		+= 1;
												app.shop_all_price						+= app.shop_price_list[app.menu_csr];
											}
											else
											{
												break;
											}
										}
										
										// After adding, the cursor falls back from 3 to 2 if ten
										// more would not pass, and from 2 to 5 if even one more
										// would fail.
										if(app.selMnu == 3)
										{
											if(sint_cmp(app, app.scr_hensu, 308, app.shop_all_price + app.shop_price_list[app.menu_csr] * 10) < 0 )
											{
												app.selMnu = 2;
											}
										}
										if(app.selMnu == 2)
										{
											if(sint_cmp(app, app.scr_hensu, 308, app.shop_all_price + app.shop_price_list[app.menu_csr]) < 0	)
											{
												app.selMnu = 5;
											}
										}
										if(app.selMnu == 3)
										{
											if(get_have_item_num(app,app.shop_item_list[app.menu_csr],0) + (app.shop_buy_num_list[app.menu_csr] + 10) >= 99)
											{
												app.selMnu = 2;
											}
										}
										if(app.selMnu == 2)
										{
											if(get_have_item_num(app,app.shop_item_list[app.menu_csr],0) + app.shop_buy_num_list[app.menu_csr] >= 99)
											{
												app.selMnu = 5;
											}
										}
										
										sel_ctrl_init(app, 1, app.selMnu, 6);
									}
									else if(app.shop_mode == 1)
									{
										for(i = 0;i < tmp;i++){
											// Mode 1 sells a unit only while the held count,
											// queried with flag 1, exceeds what is already
											// ordered.
											if(app.shop_price_list[app.menu_csr] >= 0 && get_have_item_num(app,app.shop_item_list[app.menu_csr],1) - app.shop_buy_num_list[app.menu_csr] > 0)
											{
												if(i == 0)
													snd_req_sub(app, 15, 1);
												app.shop_buy_num_list[app.menu_csr]		+= 1;
												app.shop_all_price						+= app.shop_price_list[app.menu_csr];
											}
											else
											{
												break;
											}
										}
										if(app.selMnu == 3)
										{
											if( (get_have_item_num(app,app.shop_item_list[app.menu_csr],1) - (app.shop_buy_num_list[app.menu_csr] + 10)) < 0 )
											{
												app.selMnu = 2;
											}
										}
										if(app.selMnu == 2)
										{
											if(get_have_item_num(app,app.shop_item_list[app.menu_csr],1) - app.shop_buy_num_list[app.menu_csr] <= 0)
											{
												app.selMnu = 5;
											}
										}
										sel_ctrl_init(app, 1, app.selMnu, 6);
									}
									else if(app.shop_mode == 4)
									{
										for(i = 0;i < tmp;i++){
											// Mode 4 follows the mode 0 rules but checks the total
											// against scr_hensu[255] directly.
											if(	app.shop_price_list[app.menu_csr] >= 0 && app.scr_hensu[255] >= (app.shop_all_price + app.shop_price_list[app.menu_csr])  &&
												get_have_item_num(app,app.shop_item_list[app.menu_csr],0) + app.shop_buy_num_list[app.menu_csr] < 99 )
											{
												if(i == 0)
													snd_req_sub(app, 15, 1);
												app.shop_buy_num_list[app.menu_csr]		+= 1;
												app.shop_all_price						+= app.shop_price_list[app.menu_csr];
											}
											else
											{
												break;
											}
										}
										if(app.selMnu == 3)
										{
											if(app.scr_hensu[255] < (app.shop_all_price + (app.shop_price_list[app.menu_csr] * 10)))
											{
												app.selMnu = 2;
											}
										}
										if(app.selMnu == 2)
										{
											if(app.scr_hensu[255] < (app.shop_all_price + app.shop_price_list[app.menu_csr]))
											{
												app.selMnu = 5;
											}
										}
										if(app.selMnu == 3)
										{
											if(get_have_item_num(app,app.shop_item_list[app.menu_csr],0) + (app.shop_buy_num_list[app.menu_csr] + 10) >= 99)
											{
												app.selMnu = 2;
											}
										}
										if(app.selMnu == 2)
										{
											if(get_have_item_num(app,app.shop_item_list[app.menu_csr],0) + app.shop_buy_num_list[app.menu_csr] >= 99)
											{
												app.selMnu = 5;
											}
										}
										sel_ctrl_init(app, 1, app.selMnu, 6);
									}
									else if (app.shop_mode == 8)
									{
										// Mode 8 adds one step of right_flg per press, and the
										// price once per step. It does so only while kakin_hensu
										// slot 0 covers the new total and held plus ordered stays
										// below this row's have_item_list.
										if (	app.shop_price_list[app.menu_csr] >= 0 && 
												sint_cmp(app, app.kakin_hensu, 0, (app.shop_all_price + app.shop_price_list[app.menu_csr])) >= 0	&&
												(get_have_item_num(app,app.shop_item_list[app.menu_csr],0) + app.shop_buy_num_list[app.menu_csr]) < app.have_item_list[app.menu_csr] )
										{
											snd_req_sub(app, 15, 1);
											app.shop_buy_num_list[app.menu_csr]	+= (sbyte)right_flg;
											app.shop_all_price					+= app.shop_price_list[app.menu_csr];
										}
										if (app.selMnu == 2 )
										{
											if(sint_cmp(app, app.kakin_hensu, 0, (app.shop_all_price + app.shop_price_list[app.menu_csr])) < 0	)
											{
												app.selMnu = 5;
											}
										}
										if(app.selMnu == 2)
										{
											if(get_have_item_num(app,app.shop_item_list[app.menu_csr],0) + app.shop_buy_num_list[app.menu_csr] >= app.have_item_list[app.menu_csr])
											{
												app.selMnu = 5;
											}
										}
										sel_ctrl_init(app, 1, app.selMnu, 6);
									}
								}
							}
						}
						else
						{
							if (app.shop_sel_flg == 9 || app.shop_sel_flg == 3)
							{
								// Without a confirm, sel_ctrl moves the choice. In the quantity
								// menu, a changed choice is then checked against what is allowed.
								app.selAsk = sel_ctrl(app);
							}
							else {
								tmp = app.selMnu;
								app.selMnu = sel_ctrl(app);
								
								if(tmp != app.selMnu)
								{
									// flg marks which of the six entries can act right now.
									// Entries 4 and 5 are never cleared, so there is always
									// somewhere to land.
									int[] flg = new int[] { 1, 1, 1, 1, 1, 1 };
									// Entry 0 needs at least 11 ordered, and entry 1 needs at
									// least 2.
									if(app.shop_buy_num_list[app.menu_csr] < 1 + 10)
									{
										flg[0] = 0;
									}
									if(app.shop_buy_num_list[app.menu_csr] <= 1)
									{
										flg[1] = 0;
									}
									// Entries 2 and 3 repeat the per-mode limits used by the add
									// branches, with the ten-step test using the price times ten.
									if(app.shop_mode == 0)
									{
										if(app.shop_price_list[app.menu_csr] < 0 || sint_cmp(app, app.scr_hensu, 308, app.shop_all_price + app.shop_price_list[app.menu_csr])  < 0	|| get_have_item_num(app,app.shop_item_list[app.menu_csr],0) + app.shop_buy_num_list[app.menu_csr] >= 99 )
										{
											flg[2] = 0;
										}
										if(app.shop_price_list[app.menu_csr] < 0 || sint_cmp(app, app.scr_hensu, 308, app.shop_all_price + app.shop_price_list[app.menu_csr] * 10) < 0	|| get_have_item_num(app,app.shop_item_list[app.menu_csr],0) + (app.shop_buy_num_list[app.menu_csr] + 10) > 99 )
										{
											flg[3] = 0;
										}
									}
									else if(app.shop_mode == 1)
									{
										if(app.shop_price_list[app.menu_csr] < 0 || get_have_item_num(app,app.shop_item_list[app.menu_csr],1) - app.shop_buy_num_list[app.menu_csr] <= 0)
										{
											flg[2] = 0;
										}
										if(app.shop_price_list[app.menu_csr] < 0 || get_have_item_num(app,app.shop_item_list[app.menu_csr],1) - (app.shop_buy_num_list[app.menu_csr] + 10) < 0)
										{
											flg[3] = 0;
										}
									}
									else if(app.shop_mode == 4)
									{
										if(app.shop_price_list[app.menu_csr] < 0 || app.scr_hensu[255] < (app.shop_all_price + app.shop_price_list[app.menu_csr]) || get_have_item_num(app,app.shop_item_list[app.menu_csr],0) + app.shop_buy_num_list[app.menu_csr] >= 99 )
										{
											flg[2] = 0;
										}
										if(app.shop_price_list[app.menu_csr] < 0 || app.scr_hensu[255] < (app.shop_all_price + (app.shop_price_list[app.menu_csr] * 10)) || get_have_item_num(app,app.shop_item_list[app.menu_csr],0) + (app.shop_buy_num_list[app.menu_csr] + 10) > 99 )
										{
											flg[3] = 0;
										}
									}
									else if (app.shop_mode == 8)
									{
										// Mode 8 disables the minus-one entry at or below
										// right_flg and always disables both ten-steps.
										if(app.shop_buy_num_list[app.menu_csr] <= right_flg)
										{
											flg[1] = 0;
										}
										if (app.shop_price_list[app.menu_csr] < 0 || sint_get(app, app.kakin_hensu, 0) < (app.shop_all_price + app.shop_price_list[app.menu_csr]) || get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) + app.shop_buy_num_list[app.menu_csr] >= app.have_item_list[app.menu_csr])
										{
											flg[2] = 0;
										}
										flg[3] = 0;
										flg[0] = 0;
									}
									
									// A disabled entry is skipped in the direction of the held
									// joyCnt bit, with 0x80 stepping back and 0x40 stepping
									// forward, wrapping over 0 to 5.
									while (flg[app.selMnu] == 0)
									{
										if((app.joyCnt & 0x00000080L) != 0)
										{
											app.selMnu--;
											if(app.selMnu < 0)	app.selMnu += 6;
										}
										else if((app.joyCnt & 0x00000040L) != 0)
										{
											app.selMnu++;
											if(app.selMnu >= 6)	app.selMnu -= 6;
										}
									}
									sel_ctrl_init(app, 1, app.selMnu, 6);
								}
							}
						}
					}
					else
					if((shared_data.joyTrg & 0x00001400L) != 0)
					{
						// States of 11 and up return to the list here, setting sftKeyChg to 3.
						app.sftKeyChg = 3;
						
						snd_req_sub(app,KEY_DIR_4,1);
						app.shop_sel_flg = 0;
					}
				}
				else if((shared_data.joyTrg & _KEY_DIR_SELECT) != 0 || (bonus != 0))
				{
					// Confirm on the list opens the state for the current shop mode, but only when
					// the row passes that mode's check.
					if (app.mnuMax > 0)
					{
						// Modes 0 and 1 open at count 1 with the unit price as the total. The
						// cursor starts on entry 2, or on 5 when one more unit would already fail.
						if ((app.shop_mode == 0 && sint_cmp(app, app.scr_hensu, 308, app.shop_price_list[app.menu_csr]) >= 0 && get_have_item_num(app,app.shop_item_list[app.menu_csr],0) < 99) || (app.shop_mode == 1 && app.shop_price_list[app.menu_csr] >= 0))
						{
							tmp = 0;
							if(app.shop_mode == 0)
							{
								app.shop_sel_flg = 1;
							}
							else if(app.shop_mode == 1)
							{
								app.shop_sel_flg = 2;
							}
							snd_req_sub(app,KEY_DIR_4,1);
							app.shop_buy_num_list[app.menu_csr] = 1;
							app.shop_all_price = app.shop_price_list[app.menu_csr];
							app.selMnu = 2;
							if(app.shop_mode == 0)
							{
								if(sint_cmp(app, app.scr_hensu, 308, app.shop_all_price + app.shop_price_list[app.menu_csr]) < 0	|| get_have_item_num(app,app.shop_item_list[app.menu_csr],0) + app.shop_buy_num_list[app.menu_csr] >= 99 )
								{
									app.selMnu = 5;
								}
							}
							else if(app.shop_mode == 1 && get_have_item_num(app,app.shop_item_list[app.menu_csr],1) - app.shop_buy_num_list[app.menu_csr] <= 0)
							{
								app.selMnu = 5;
							}
							
							sel_ctrl_init(app, 1, app.selMnu, 6);
						}
						else if(app.shop_mode == 1 && app.shop_price_list[app.menu_csr] < 0) 
						{
							// error mes 
							snd_req_sub(app,KEY_DIR_4,1);
							
							// Selling a row with a negative price opens a dialog instead, which
							// blocks input until dialogFlg clears.
							shared_data.dialogFlg = 2;
							if(japan)
							{
								dialog(app,"このアイテムは売却できません！");
							}
							else
							{
								dialog(app,"Cannot sell!");
							}
						}
						else if(app.shop_mode == 3 && get_have_item_num(app,250,1) > 0 && get_have_item_num(app,app.shop_item_list[app.menu_csr],0) < 99)
						{
							// Mode 3 needs at least one item 250 and fewer than 99 of the chosen
							// item, then asks with choice 0 preselected.
							app.shop_sel_flg = 9;
							snd_req_sub(app,KEY_DIR_4,1);
							app.selAsk = 0;
							sel_ctrl_init(app, 1, app.selAsk, 2);
							app.shop_all_price = 1;	// 暫定
						}
						else if(app.shop_mode == 2 && get_have_item_num(app,313,1) > 0 && app.shop_item_list[app.menu_csr] < 257 && get_have_item_num(app,(short)(app.shop_item_list[app.menu_csr] + 3),0) < 99)
						{
							// Mode 2 needs item 313, a row id below 257, and fewer than 99 of id +
							// 3.
							app.shop_sel_flg = 3;
							snd_req_sub(app,KEY_DIR_4,1);
							app.selAsk = 0;
							sel_ctrl_init(app, 1, app.selAsk, 2);
							app.shop_all_price = 1; // 暫定
						}
						else if(app.shop_mode == 4 && app.scr_hensu[255] >= app.shop_price_list[app.menu_csr] && get_have_item_num(app,app.shop_item_list[app.menu_csr],0) < 99)
						{
							tmp = 0;
							// Mode 4 opens the quantity menu when scr_hensu[255] covers one unit
							// and fewer than 99 are held.
							app.shop_sel_flg = 4;
							snd_req_sub(app,KEY_DIR_4,1);
							app.selMnu = 2;
							sel_ctrl_init(app, 1, app.selMnu, 6);
							app.shop_buy_num_list[app.menu_csr] = 1;
							app.shop_all_price = app.shop_price_list[app.menu_csr];
						}
						else if (app.shop_mode == 8 && sint_get(app, app.kakin_hensu, 0) >= app.shop_price_list[app.menu_csr] && get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) < app.have_item_list[app.menu_csr])
						{
							// Mode 8 opens with the cursor on entry 4 and one step of right_flg
							// already ordered.
							app.shop_sel_flg = 8;
							snd_req_sub(app, KEY_DIR_4, 1);
							app.selMnu = 4;
							sel_ctrl_init(app, 1, app.selMnu, 6);
							app.shop_buy_num_list[app.menu_csr] = (sbyte)right_flg;
							app.shop_all_price = app.shop_price_list[app.menu_csr];
						}
					}
				}
				else
				{
					// For plain cursor movement, item_csr_move_sub works on a two-element array
					// holding the cursor and page start, which is copied back afterwards.
					int[] tmparray = {app.menu_csr,app.menu_idx_start};
					app.item_csr_mode = 2;
					tmp = app.menu_idx_start;
					item_csr_move_sub(app, tmparray, menu_len, app.mnuMax, 7);
					app.menu_csr = tmparray[0];
					app.menu_idx_start = tmparray[1];
					app.scr_hensu[287] = 0;
				}
			}
		}
	}

	/// <summary>
	/// Moves back one page. From the first page it wraps to the last page start, a multiple of
	/// menu_show_max, adds the same offset to the cursor and clamps it to the last row. With 20
	/// rows and 9 per page, start 0 and cursor 3 become start 18 and cursor 21, which is clamped to
	/// 19.
	/// </summary>
	private void menu_page_up(ref int menu_start, ref int menu_csr, int menu_max, int menu_show_max)
	{
		if(menu_start - menu_show_max < 0)
		{
			menu_start = ((menu_max) / menu_show_max) * menu_show_max;
			// When the row count is an exact multiple of the page size, the computed start would
			// lie past the end, so the last full page is used instead. With 18 rows, this gives
			// start 9 and cursor 3 + 9 = 12.
			if(menu_start == menu_max)
			{
				menu_start =  menu_max - menu_show_max;
				menu_csr =  menu_csr + ((menu_max - menu_show_max) / menu_show_max) * menu_show_max;
			}
			else
			{
				menu_csr =  menu_csr + ((menu_max) / menu_show_max) * menu_show_max;
			}
			
			if(menu_csr >= menu_max)	menu_csr = menu_max - 1;
		}
		else
		{
			menu_start = menu_start - menu_show_max;
			menu_csr = menu_csr - menu_show_max;
		}
	}
	/// <summary>
	/// Moves forward one page. From the last page it wraps to start 0 and keeps the cursor's
	/// position within the page by taking the remainder, so cursor 12 with 9 per page becomes 3.
	/// Otherwise the cursor is clamped to the last row when the final page is short.
	/// </summary>
	private void menu_page_down(ref int menu_start, ref int menu_csr, int menu_max, int menu_show_max)
	{
		if(menu_start + menu_show_max >= menu_max)
		{
			menu_start = 0;
			menu_csr = (menu_csr % menu_show_max);
		}
		else
		{
			menu_start = menu_start + menu_show_max;
			menu_csr = menu_csr + menu_show_max;
			if(menu_csr >= menu_max)	menu_csr = menu_max - 1;
		}
	}
	
	/*------------------------------
	 * mntlib共通
	 * 単純初期一ページ型
	 * tbl...保持配列
	 * dsp_max...1頁に表示される数
	 * max...項目数
	 * x...x座標(左端)
	 * y...y座標(上端)
	 * sizex...横幅
	 * sizey...縦幅（高さ）
	 * col...塗り潰す色
	 * col2...選択時の文字色
	 * col3...通常時の文字色
	 * hight...行間（通常８ピクセル）
	 * flg...不明（使わないはず）
	 */
	private int menu_proc(GameLib app, string[] tbl, int dsp_max, int max, int x, int y, int sizex, int sizey, int bcol, int scol, int ncol, int height, int flg)
	{
		// Returns the selected index when a confirm or a second tap on the same row arrives;
		// otherwise it moves the cursor and returns -1. While a dialog is open, or when max is 0,
		// it only draws the background.
		int tmp;
		int bonus = 0;
		
		/* 初期化 */
		int ret = -1;
		
		// ベースの枠色
		if( bcol != -1)
		{
			// A bcol of -1 skips the background fill.
			__setColor(app, bcol);
			_fillRect(x, y, sizex, sizey);
		}
		
		/* 人数が０の場合は何もしない */
		if(shared_data.dialogFlg != 0 )
		{
			
		}
		else
		{
			if(max > 0)
			{
				
				/* タップ処理 */
				if( (app.joyCnt & 0x000004C9L) == 0 )
				if( (shared_data.joyTrg & 0x00070000L) != 0 )
				{
					// Touch key indices in mask 0x70000 are offset by 4, and the page start is
					// added, to give the row.
					tmp = app.menu_idx_start + get_sc_key_idx(shared_data.joyTrg & 0x00070000L) - 4;
					
					if(app.menu_csr != tmp)
					{
						app.menu_csr = tmp;
						snd_req_sub(app,15,1);
					}
					else
					{
						bonus = 1;
					}
				}
				
				/* 決定ボタン */
				if( (shared_data.joyTrg & _KEY_DIR_SELECT) != 0 || (bonus != 0))
				{
					// 使用として画面消去
					shared_data.not_flip_cnt = 2;
					// On confirm, not_flip_cnt is set to 2 and sound 16 plays before the index is
					// returned.
					snd_req_sub(app,16,1);
					
					return app.menu_csr;
				}
				else
				{
					
					/* 移動 */
					
					int[] tmparray = {app.menu_csr,app.menu_idx_start};
					item_csr_move_sub(app, tmparray, dsp_max, max, 1);
					app.menu_csr = tmparray[0];
					app.menu_idx_start = tmparray[1];
					
				}
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Returns 1 when the enemy number in battle slot idx is in the fixed list a, and 0 otherwise.
	/// idx counts the player slots first, so idx - btl_ply_max must be a valid enemy index.
	/// </summary>
	private int non_jaaku_mon_chk(GameLib app, int idx)
	{
		int[] a = {150, 11, 3,12,4,13,2,18,19,20,21,23,24,25,26,27,28,185,5,184,6,7,186,187,188,189};
		
		int i,mem;
		int flg = 0;
		
		for(i = 0, mem = a.Length;i < mem;i++)
		{
			if(a[i] == app.btl_emy_no[idx-shared_data.btl_ply_max])
			{
				flg = 1;
				break;
			}
		}
		return flg;
	}
}
