/*
 * Runs Google Play Games cloud saving for the game. A state machine in ctrl handles sign-in and
 * sync prompts, cloud_ctrl advances load and save results, and dialog_req and dialog_ctrl queue
 * and show modal dialogs whose buttons call back into this class. NerdGPG callbacks only set flags
 * such as cloud_save_load_flg, and the next cloud_ctrl call acts on them, so the owner must keep
 * calling ctrl, cloud_ctrl and dialog_ctrl. A save goes through game_save_all, cloud_save_ask,
 * cloud_save, save_cloud and save_cloud_exec, then a version-check load, then the real upload.
 * Persistent choices live in small named records read and written through gameSystem.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;
using System.Runtime.InteropServices;

/// <summary>
/// Implements IModalDialogUser so the shared ModalDialog reports button presses through
/// ModalSelectedButton1 to 3.
/// </summary>
public class GPLAY : MonoBehaviour,IModalDialogUser {
	public int init_flg;
    public int system_sync_flg;
    public int cloud_update_flg;
    public int cloud_update_load_agp;
    public int ema_never_use_flg;
    public int set_auth_result_flg;
    public int save_dialog_mode;
    public bool japan=true;
    public int after_server_init;
    /// <summary>
    /// -1 means the "gpg_forever_flg" record has not been read yet, and 0 or 1 mirror that record.
    /// 2 and -2 are requests that cloud_ctrl writes to the record and then turns into 1 or 0.
    /// </summary>
    public int never_use_flg=-1;
    /// <summary>
    /// Holds the last downloaded cloud image, a 4-byte little-endian version followed by record
    /// data, and game_load_exec applies it. save_cloud_exec also replaces it with outgoing buffers.
    /// </summary>
    public byte[] cloud_buff;
    public sbyte[] save_cloud_buff_work;
    /// <summary>
    /// Drives cloud_ctrl: -1 idle, 1 success, 2 load failure, 3 and 4 delayed requests that become
    /// 5 and 6, 5 start a version-check load, 6 apply cloud_buff, 7 waiting for an upload callback,
    /// 8 upload failure to retry.
    /// </summary>
    public int cloud_save_load_flg;
    public int cloud_load_ver=-1;
    /// <summary>
    /// Tells cloud_ctrl what a success (flag 1) means: 2 upload finished, 3 pre-save version check,
    /// 4 sync version check, and 5 or any other value apply the loaded data.
    /// </summary>
    public int cloud_save_load_mode;
    /// <summary>
    /// Starts at -1 so the first ctrl call rebuilds auto_sync_flg from storage. 0 means nothing to
    /// do, and any other value is first written to sync slot 0.
    /// </summary>
    public int alway_sync_flg=-1;
	public int auth_flg;
	/// <summary>
	/// Bit flags rebuilt by ctrl: bits 1 and 4 for sync slot 0 holding 1 or 2, bits 2 and 8 for
	/// slot 1 holding 1 or 2.
	/// </summary>
	public int auto_sync_flg;
    /// <summary>
    /// -1 until game_save_all first reads the record, then 0 or 1 from storage. It becomes 2 after
    /// the user ticks the option in a save prompt, and cloud_ctrl then stores that as 1.
    /// </summary>
    public int auto_save_flg=-1;
	public int sys_game_save;
    public int last_cloud_save_status;
	public int final_server_version;
	public int final_local_version;
	/// <summary>
	/// Selects the ctrl step: 0 and 1 are start-up steps, 2 is idle dispatch, 3 signs in, 4 signs
	/// out, and 5 waits to schedule a sync prompt after sign-in.
	/// </summary>
	public int gplay_ctrl_mode=-1;
	public int sys_set_option_flg;
	private int login_wait;
	/// <summary>
	/// A single pending command for ctrl, -1 when empty. ctrl_com_set fills it and the idle step
	/// copies it into gplay_ctrl_mode.
	/// </summary>
	private int command_work;
	public int sync_flg;
	public int next_synch_chk_flg;
	/// <summary>
	/// The request that ctrl's idle step dispatches: 1 after sign-in, 6 a sync prompt, 2 to 5 cloud
	/// loads, 0 none.
	/// </summary>
	public int next_sync_flg;
	public int sync_cnt_flg;
	
	private Action<int> dialog_cb;
	private string dialog_titile=string.Empty;
	private string dialog_msg=string.Empty;
	private string dialog_btn1=string.Empty;
	private string dialog_btn2=string.Empty;
	private string dialog_btn3=string.Empty;
	private string dialog_btn4=string.Empty;
	private string dialog_btn5=string.Empty;
	public int dialog_ans=-1;
	/// <summary>
	/// 1 from the moment dialog_ctrl shows a dialog until a button callback clears it.
	/// </summary>
	private int dialog_flg;
	/// <summary>
	/// This and sys_dialog_flg_wait are countdowns that keep dialog_ctrl reporting busy for some
	/// calls after a dialog closes.
	/// </summary>
	private int dialog_flg_wait;
	private int sys_dialog_flg_wait;
	private int save_load_key_num;
	int screensizex;
	int screensizey;
	
	private ModalDialog.ModalBool showOKDialog;
	private ModalDialog.ModalBool showYesNoCancelDialog;
	private ModalDialog.ModalBool showOneButtonDialog;
	private ModalDialog.ModalBool showTwoButtonDialog;
	private ModalDialog.ModalBool showThreeButtonDialog;
    /// <summary>
    /// 61444 bytes is a 4-byte version header plus ten 6144-byte records, the layout that
    /// game_save_all fills and game_load_exec reads.
    /// </summary>
    public sbyte[] save_cloud_buff=new sbyte[61444];
    public sbyte[] save_cloud_work;
    public int save_cloud_ver;
    public int save_cloud_len;
    public int save_cloud_mode;
    public int save_cloud_box;
    /// <summary>
    /// Counts retries of failed uploads and is shared by every instance because it is static. It is
    /// reset when an upload starts from the version check.
    /// </summary>
    public static int retry_cnt=0;

    /// <summary>
    /// Local cloud version cached by get_cloud_data_ver. cloud_save_ask saves with this value plus
    /// one.
    /// </summary>
    static int sys_cloud_data_ver;
    /// <summary>
    /// Re-entry guard for set_opt_use_flg, which calls get_opt_use_flg, which can call
    /// set_opt_use_flg again when the record is missing.
    /// </summary>
    static int set_opt_use_flg_exec;
    /// <summary>
    /// Each button callback passes 1, 2 or 3 to the callback given to dialog_req, then clears
    /// dialog_flg so dialog_ctrl starts its after-close countdown.
    /// </summary>
    public void ModalSelectedButton1(string id) {
        if (dialog_cb!=null) dialog_cb(1);
        dialog_flg=0; 
    }

	public void ModalSelectedButton2(string id) {
        if (dialog_cb!=null) dialog_cb(2);
        dialog_flg=0; 
    }

	public void ModalSelectedButton3(string id) {
        if (dialog_cb!=null) dialog_cb(3);
        dialog_flg=0; 
    }

	public void OnGPGCloudSaveResult(string result) {
		Debug.Log("GPG CloudSaveResult "+result);
	}

	/// <summary>
	/// The shared modal dialog is drawn on each GUI pass of this component.
	/// </summary>
	void  OnGUI() {
        MonoSingleton<ModalDialog>.Instance.ModalDialogGui ();
	}

	
	/// <summary>
	/// Sets the start state. gplay_ctrl_mode 0 lets the first ctrl call move to idle,
	/// sys_set_option_flg -2 marks the first-run cloud question as unanswered, and the Social API
	/// is pointed at GPGSocial so sign_in authenticates through it.
	/// </summary>
	void Awake() {
		init_flg=0;
        cloud_update_load_agp=0;
		cloud_update_flg=0;
		next_synch_chk_flg=0;
		save_dialog_mode=0;
		command_work=-1;
        login_wait=-1;
        cloud_buff=null;
        cloud_save_load_flg=-1;
        cloud_save_load_mode=0;
        gplay_ctrl_mode=0;
        sys_set_option_flg = -2;

        Social.Active=new GPGSocial();
        showOKDialog = new ModalDialog.ModalBool(true);
        showYesNoCancelDialog = new ModalDialog.ModalBool(true);
        showOneButtonDialog = new ModalDialog.ModalBool(true);
        showTwoButtonDialog = new ModalDialog.ModalBool(true);
        showThreeButtonDialog = new ModalDialog.ModalBool(true);
        setScreenSize (640, 480);
	}

	public void setScreenSize(int x, int y) {
		screensizex = x;
		screensizey = y;
	}

	void  OnDestroy() {
        cloud_buff=null;
	}
	
	/// <summary>
	/// Returns 1 when the command is queued and -1 when one is already pending. The command is a
	/// gplay_ctrl_mode value, for example 3 to sign in or 4 to sign out.
	/// </summary>
	public int ctrl_com_set(int com) {
		if (command_work==-1) command_work=com; else return -1;
		return 1;
	}
	
	/// <summary>
	/// Queues a dialog for dialog_ctrl instead of showing it. Clearing the ModalDialog check flag
	/// stops an earlier tick from reaching this dialog's callback, and both countdowns are set to
	/// 4. A second call before dialog_ctrl runs overwrites the queued dialog.
	/// </summary>
	public void dialog_req(string title,string msg,string btn1,string btn2,string btn3,string btn4,string btn5,Action<int> cb) {
        MonoSingleton<ModalDialog>.Instance.clr_chk_flg();
		dialog_cb=cb;
		dialog_titile=title;
		dialog_msg=msg;
		dialog_btn1=btn1;
		dialog_btn2=btn2;
		dialog_btn3=btn3;
		dialog_btn4=btn4;
		dialog_btn5=btn5;
		dialog_ans=-1;
		dialog_flg_wait=4;
		sys_dialog_flg_wait=4;
	}
	
	/// <summary>
	/// Shows the queued dialog once and reports whether dialog activity is still going on. Layouts
	/// are tried in order: a btn4 label gives a one-button dialog showing the title, or the message
	/// when the title is empty. A btn5 label gives three buttons plus that extra option, three
	/// labels give three buttons, and anything else gives two. Clearing the title and message
	/// consumes the request.
	/// </summary>
	public bool dialog_ctrl() {
		if (dialog_titile!=string.Empty || dialog_msg!=string.Empty) {
			if (dialog_btn4!=string.Empty) {
				if (dialog_titile!=string.Empty) MonoSingleton<ModalDialog>.Instance.Show (dialog_titile,dialog_btn4,this);
				else MonoSingleton<ModalDialog>.Instance.Show (dialog_msg,dialog_btn4,this);
				dialog_flg=1; 
			} else if (dialog_btn5!=string.Empty) {
				MonoSingleton<ModalDialog>.Instance.Show (dialog_titile,dialog_btn1,dialog_btn2,dialog_btn3,dialog_btn5,this,dialog_msg);
				dialog_flg=1; 
			} else if (dialog_btn1!=string.Empty && dialog_btn2!=string.Empty && dialog_btn3!=string.Empty) {
				MonoSingleton<ModalDialog>.Instance.Show (dialog_titile,dialog_btn1,dialog_btn2,dialog_btn3,dialog_btn4,this,dialog_msg);
				dialog_flg=1; 
			} else {
   				MonoSingleton<ModalDialog>.Instance.Show (dialog_titile,dialog_btn1,dialog_btn2,this,dialog_msg);
				dialog_flg=1; 
            }
			dialog_titile=string.Empty;
			dialog_msg=string.Empty; 
        }
		// While the dialog is open, sys_dialog_flg_wait is held at 4. After it closes, four calls
		// count that down and four more count down dialog_flg_wait, so with the values from
		// dialog_req the ninth call after closing is the first to return false.
		if (dialog_flg!=0) {
			sys_dialog_flg_wait=4;
			return true;
		}
		if (sys_dialog_flg_wait>0) {
			sys_dialog_flg_wait--;
			return true;
		}
		if (dialog_flg_wait>0) {
			dialog_flg_wait--;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Button 2 (Enable) stores 1 and any other button stores 0. ctrl applies the value on its next
	/// call and then sets it to -1.
	/// </summary>
	public void action_cloud_enable(int ans) {
		if (ans==2) {
			sys_set_option_flg=1;
		} else {
			sys_set_option_flg=0;
		}
	}
	
	public void action_cloud_end(int ans) {
		next_sync_flg=0;
	}
	
	/// <summary>
	/// temp is 1 when auto-sync was already on (bit 4) or the option was ticked. Button 2 schedules
	/// a server version check (next_sync_flg 2) and, when temp is set, has ctrl store auto-sync as
	/// value 2 in sync slot 0. Button 1 clears the request. alway_sync_flg is zeroed first, so ctrl
	/// writes nothing unless temp is set.
	/// </summary>
	public void action_cloud_auto_load(int ans) {
		int temp=0;
		if ((auto_sync_flg&4)==0) {
			if (MonoSingleton<ModalDialog>.Instance.get_chk_flg()==1) temp=1;
		} else temp=1;
		alway_sync_flg=0;
		switch (ans) {
		case 1:
		    next_sync_flg=0;
			break;
		case 2:
			if (temp!=0) alway_sync_flg=2;
		    next_sync_flg=2;
			break;
		}
	}

	/// <summary>
	/// Each call applies pending option and sync settings, then runs one step of the sign-in and
	/// sync state machine chosen by gplay_ctrl_mode.
	/// </summary>
	public void ctrl(gameSystem game_system) {
		// A first-run answer from action_cloud_enable is written here, where gameSystem is
		// available. set_auth_result_flg is cleared so the prompt step leaves its first-run
		// branch.
		if (sys_set_option_flg>=0) {
        	set_auth_result_flg=0;
			set_opt_use_flg( game_system,sys_set_option_flg);
			sys_set_option_flg=-1;
		}
		if (alway_sync_flg!=0) {
			// set_synch_flg writes a fresh 2-byte record, so writing slot 0 also resets slot 1 to
			// 0.
			if (alway_sync_flg!=-1) {
	           	set_synch_flg( game_system,0,alway_sync_flg);
				alway_sync_flg=-1;
			}
			// Rebuilds the bit flags from storage. For example, slot 0 holding 2 and slot 1
			// holding 1 gives 4|2 = 6.
			if (alway_sync_flg==-1) {
				alway_sync_flg=0;
				auto_sync_flg=0;
				switch (get_synch_flg(game_system,0)) {
				case 1:
					auto_sync_flg|=1;
					break;
				case 2:
					auto_sync_flg|=4;
					break;
				}
				switch (get_synch_flg(game_system,1)) {
				case 1:
					auto_sync_flg|=2;
					break;
				case 2:
					auto_sync_flg|=8;
					break;
				}
			}
		}
		switch(gplay_ctrl_mode)	{
		case 0:
			sys_game_save=0;
			gplay_ctrl_mode=2;
			break;
		case 1:
			gplay_ctrl_mode=3;
			break;
		// The sign-in result arrives through OnAuthCB, which sets next_sync_flg to 1 on success.
		case 3:
			auto_sync_flg=0;
			gplay_ctrl_mode=2;
			sys_game_save=0;
			sign_in();
			break;
		case 2:
			// A queued command takes priority over sync requests for this call.
			if (command_work!=-1) {	
				gplay_ctrl_mode=command_work;
				command_work=-1;
			} else {
	   			int temp=next_sync_flg;
				switch(next_sync_flg)	{
				case 0:
					system_sync_flg=0;
					break;
				// Just after sign-in: switch to mode 5 to schedule the prompt. When
				// after_server_init is set, a 4-byte zero payload with version 0 goes through the
				// checked save path and both sync slots are cleared.
				case 1:
					gplay_ctrl_mode=5;
					command_work=-1;
				    next_sync_flg=0;
					if (after_server_init!=0) {
						sbyte[] temp_byte=new sbyte[4]{0,0,0,0};
						cloud_save(temp_byte,4,0,1);
						set_synch_flg(game_system,0,0);
						set_synch_flg(game_system,1,0);
						auto_sync_flg=0;
					}
					break;
				// Prompt step. Right after an auth result, the enable-cloud-saving question is
				// queued when the option has never been answered. get_opt_use_flg returns -1 for a
				// missing record while writing a default of 1, and that default is then
				// overwritten with 0 until the user answers.
				case 6:
					if (set_auth_result_flg==1 && sys_dialog_flg_wait==0) {
						if (sys_set_option_flg==-2 || get_opt_use_flg(game_system)==-1) {
		        			if (get_opt_use_flg(game_system)==-1) set_opt_use_flg( game_system,0);
							sys_set_option_flg=-1;
							if (japan) dialog_req(string.Empty,"このアプリではクラウドセーブを利用して他の端末と\nセーブデータを共有する事ができます。\n \n既に他の端末でクラウドセーブを利用されている場合\nは、データが上書きされないようご注意ください。\n \nクラウドセーブを有効にしますか？\n \n※この設定はオプションでも変更可能です。",
								"キャンセル","有効にする","","","",action_cloud_enable);
							else  dialog_req(string.Empty,"This application uses cloud saving, which allows save\ndata to be accessible with other mobile devices.\n \nIf cloud saving is already enabled on another mobile\ndevice, please ensure data is not overwritten.\n \n \nEnable cloud saving?\n \n※This setting can be changed in the Option menu.",
								"Cancel","Enable","","","",action_cloud_enable);
						}
					} else {
						// On later calls, once no dialog countdown is running: if cloud saving is
						// enabled, not permanently disabled and the user is signed in, ask whether
						// to sync. When auto-sync (bit 4) is on, button 2 is simulated with the
						// tick cleared instead. A signed-out user gets a failure notice.
						if (sys_dialog_flg_wait==0) {
							next_sync_flg=0;
							if (get_opt_use_flg_full(game_system)!=0) {
								if (status_chk()!=0) {
									if ((auto_sync_flg&4)==0) {
										system_sync_flg=1;
										if (japan) dialog_req(string.Empty,"クラウドセーブを利用して、サーバ上のデータと同期\nします。\nクラウドのセーブデータは上書きされます。\n同期しない場合は、ローカルセーブのみ行います。",
											"同期しない","同期する","","","次回以降、自動的に同期する",action_cloud_auto_load);
										else dialog_req(string.Empty,"The data will be synced with the data on the server \nusing cloud saving.\n \nThe cloud save data will be overwritten.\nIf not synced, the data will only be saved locally.",
											"Do not sync","Sync","","","Auto-sync from now on",action_cloud_auto_load);
									} else {
										MonoSingleton<ModalDialog>.Instance.clr_chk_flg();
										action_cloud_auto_load(2);
									}
								} else {
									if (japan) dialog_req(string.Empty,"通信に失敗しました。\nサーバ上のセーブデータと同期する事ができません。",
										"","","","OK","",action_cloud_end);
									else dialog_req(string.Empty,"Transmission failed.\nUnable to sync with the data on\n the server.",
										"","","","OK","",action_cloud_end);
								}
							}
						}
					}
					break;
                // Values 2 to 5 hand over to cloud_ctrl. 2 and 3 both end in a version-check load,
                // 3 one call later through flag 3. 4 and 5 apply cloud_buff one call later through
                // flag 4.
                case 2:
                    cloud_save_load_flg = 5;
		          	next_sync_flg = 0;
                    break;
				case 3:
					cloud_save_load_flg = 3;
		          	next_sync_flg = 0;
					break;
				case 4:
					cloud_save_load_flg = 4;
		          	next_sync_flg = 0;
                    break;
				case 5:
					cloud_save_load_flg = 4;
		          	next_sync_flg = 0;
					break;
				}
			}
			break;

		case 4:
			gplay_ctrl_mode=2;
			sign_out();
			break;
			
		// Mode 5 gives up when cloud saving is permanently disabled. Otherwise, once no dialog
		// countdown is running and the user is signed in, it schedules the prompt (6), or a direct
		// version check (2) when slot 0 holds 1 (bit 1). While signed out it stays in mode 5. If a
		// countdown is still running, sync_flg is set without scheduling anything, and the machine
		// returns to idle once sync_flg is set.
		case 5:
			if (get_forever_flg(game_system)==1) {
				next_sync_flg=0;
				gplay_ctrl_mode=2;
			} else {
				if (sync_flg==0 && sync_cnt_flg< 50)	{
					if (sys_dialog_flg_wait==0) {
						if (auth_flg!=0) {
							sync_flg=1;
							if ((auto_sync_flg&1)==0) {
								next_sync_flg=6;
							} else {
								next_sync_flg=2;
							}
						}
					} else sync_flg=1;
				}
				if (sync_flg!=0) gplay_ctrl_mode=2;
			}
			break;
		}
	}
	
	public void sign_in() {
		Social.localUser.Authenticate(OnAuthCB); 
	}

    /// <summary>
    /// Load callback for load_cloud. It reads the loaded bytes for save_cloud_box and reports slot
    /// 0 on failure.
    /// </summary>
    void OnLoaded(bool result) {
        if (result) {
            byte[] data=NerdGPG.Instance().getKeyLoadedData(save_cloud_box);
            OnStateLoaded(result,save_cloud_box,data);
        } else {
            OnStateLoaded(result,0,null);
        }
    }

    /// <summary>
    /// Load callback for the pre-save version check. Unlike OnLoaded, it reports save_cloud_box on
    /// failure.
    /// </summary>
    void OnLoadedSave(bool result) {
        if (result) {
            byte[] data=NerdGPG.Instance().getKeyLoadedData(save_cloud_box);
            OnStateLoaded(result,save_cloud_box,data);
        } else {
            OnStateLoaded(result,save_cloud_box,null);
        }
    }

    void OnSaved(bool result) {
        OnStateSaved(result,save_cloud_box);
    }

	/// <summary>
	/// Marks that an auth result arrived, which steers the prompt step into its first-run branch.
	/// Success resets sync_flg and requests next_sync_flg 1, sending ctrl into mode 5. Failure
	/// leaves next_sync_flg unchanged.
	/// </summary>
	void OnAuthCB(bool result) {
		set_auth_result_flg=1;
		if (result) {
			auth_flg=1;
			sync_flg=0;
		} else {
			auth_flg=0;
		}
		if (auth_flg!=0 && sync_flg==0) {
			next_sync_flg=1; 
		}
	}

	public void sign_out() {
        NerdGPG.Instance().signOut();
		auth_flg=0;
	}
	
	public void set_achievement(string id, int per) {
	}

	public void set_leaderboard(string id, int score) {
	}

	public void show_leaderboard() {
	}

	public void show_achievement() {
	}

	/// <summary>
	/// 1 when signed in, 0 otherwise. Several paths compare the result against exactly 1.
	/// </summary>
	public int status_chk() {
		return auth_flg;
	}
	
	
	public string get_response() {
		return string.Empty;
	}
	/// <summary>
	/// A tick on the prompt sets auto_save_flg to 2, so cloud_ctrl stores auto-save and later saves
	/// skip the question. Button 2 runs save_cloud_exec with the parameters save_cloud stored and
	/// sets flag 7, which cloud_ctrl leaves alone until a callback replaces it. Any other answer
	/// records the save as declined (-1) and leaves the cloud idle.
	/// </summary>
	public void action_cloud_save_chk(int ans) {
		int temp=0;
		if (auto_save_flg<=0) {
			if (MonoSingleton<ModalDialog>.Instance.get_chk_flg()==1) { 
				temp=1;
				auto_save_flg=2;
			}
		}
        if (ans == 2) {
            save_cloud_exec(save_cloud_ver,save_cloud_work,save_cloud_len,save_cloud_mode, save_cloud_box);
            cloud_save_load_flg = 7;
        } else {
            last_save_status_set(-1);
            cloud_save_load_flg = -1;
        }
	}

    
	/// <summary>
	/// Stores the save parameters and copies w into save_cloud_work only when that buffer is empty.
	/// game_save_all empties it, so each save copies once. Later calls with w null (mode 2 from
	/// cloud_ctrl) reuse the stored version, length, box and data. The copy reads len elements, so
	/// w must hold at least len.
	/// </summary>
	public void save_cloud(int ver,sbyte[] w, int len,int mode,int box) {
        if (w!=null) {
            if (save_cloud_work==null) {
                save_cloud_work=new sbyte[len];
                for(int a=0;a<len;a++) save_cloud_work[a]=w[a];
            }
		    save_cloud_ver=ver;
		    save_cloud_len=len;
            save_cloud_box=box;
        }

		save_cloud_mode=mode;

		// Mode 3 reports success at once. Mode 2 is the real upload and may ask first. Modes 0 and
		// 1 go straight to save_cloud_exec.
		if (mode==3) {
            cloud_save_load_flg=1;
        } else if (mode==2) {
           	// A stored auto-save (1) or a tick this session (2) skips the question.
           	// save_dialog_mode picks the wording: 0 is a plain save, asked only when ctrl raised
           	// no sync prompt (system_sync_flg 0); 1 is an in-app purchase; other values are points
           	// use.
           	if (auto_save_flg==1 || auto_save_flg==2) {
				MonoSingleton<ModalDialog>.Instance.clr_chk_flg();
				action_cloud_save_chk(2);
            } else if (save_dialog_mode==0) {
				if (system_sync_flg==0) {
					if (japan) dialog_req(string.Empty,"クラウドセーブを利用して、サーバ上のデータと同期\nします。\nクラウドのセーブデータは上書きされます。\n同期しない場合は、ローカルセーブのみ行います。"
						,"同期しない","同期する","","","今後確認しない", action_cloud_save_chk);
					else dialog_req(string.Empty,"The data will be synced with the data on the server \nusing cloud saving.\n \nThe cloud save data will be overwritten.\nIf not synced, the data will only be saved locally."
						,"Do not sync","Sync","","","Auto-sync from now on.", action_cloud_save_chk);
				}
			} else if (save_dialog_mode==1) {
				if (japan) dialog_req(string.Empty,"アプリ内課金を行うためにはサーバ上のデータと\n同期する必要があります。クラウドのセーブデータは上書きされます。\n同期しない場合は、ローカルセーブのみ行います。"
					,"同期しない","同期する","","","今後確認しない",action_cloud_save_chk);
                else dialog_req(string.Empty,"In order to conduct in-game transactions, the data on\nthe server must be synced.\nThe cloud save data will be overwritten.\nIf not synced, the data will only be saved locally."
                    ,"Do not sync","Sync","","","Do not ask again.",action_cloud_save_chk);
			} else {
				if (japan) dialog_req(string.Empty,"ポイントの利用の前にはサーバ上のデータと同期を\n推奨します。\n(同期を行わなければ、購入したアイテムが同期に\nより消える事があります。)\nクラウドのセーブデータは上書きされます。\n同期しない場合は、ローカルセーブのみ行います。"
					,"同期しない","同期する","","","今後確認しない",action_cloud_save_chk);
                else dialog_req(string.Empty,"It is recommended to sync the data before using\nany points.\n \n(If a sync is not conducted, point purchases may be\nlost.)\n \nThe cloud save data will be overwritten.\nIf not synced, the data will only be saved locally."
                    ,"Do not sync","Sync","","","Do not ask again.",action_cloud_save_chk);
			}
        } else {
			MonoSingleton<ModalDialog>.Instance.clr_chk_flg();
			action_cloud_save_chk(2);
        }
	}
	
	/// <summary>
	/// Mode 2 uploads a byte copy of the whole 61444-byte save_cloud_buff to the given box,
	/// whatever len was. Mode 1 writes the version header and data into save_cloud_buff and loads
	/// the box first, so cloud_ctrl can compare versions before uploading. Mode 0 only builds
	/// cloud_buff in the same layout, len + 4 bytes long, with no network call.
	/// </summary>
	public void save_cloud_exec(int ver,sbyte[] w, int len,int mode,int box) {
		int a;
        if (mode==2) {
	        cloud_buff=null;
	        if (cloud_buff==null) {
                // Casting sbyte to byte keeps the bit pattern in C#'s default unchecked context,
                // so -1 becomes 255.
                cloud_buff=new byte[save_cloud_buff.Length];
                for(a=0;a<save_cloud_buff.Length;a++) cloud_buff[a]=(byte)save_cloud_buff[a];
            }
			NerdGPG.Instance().saveToCloud(box,cloud_buff,OnSaved);
        } else if (mode!=0) {
	        // Little-endian header: version 31 becomes bytes 31, 0, 0, 0. Data follows from index
	        // 4, so len may be at most 61440.
	        save_cloud_buff[0]=(sbyte)(ver&0xff);
	        save_cloud_buff[1]=(sbyte)((ver>>8)&0xff);
	        save_cloud_buff[2]=(sbyte)((ver>>16)&0xff);
	        save_cloud_buff[3]=(sbyte)((ver>>24)&0xff);
	        for(a=0;a<len;a++) save_cloud_buff[a+4]=w[a];
			load_cloud_save(box);
		} else {
	        cloud_buff=null;
	        if (cloud_buff==null) {
                cloud_buff=new byte[len+4];
                for(a=0;a<len;a++) cloud_buff[a+4]=(byte)w[a];
           	}
	        cloud_buff[0]=(byte)(ver&0xff);
	        cloud_buff[1]=(byte)((ver>>8)&0xff);
	        cloud_buff[2]=(byte)((ver>>16)&0xff);
	        cloud_buff[3]=(byte)((ver>>24)&0xff);
		}
	}

    public void load_cloud_save(int box) {
		NerdGPG.Instance().loadFromCloud(box,OnLoadedSave);
    }
	
	public void load_cloud(int box) {
		NerdGPG.Instance().loadFromCloud(box,OnLoaded);
	}

    /// <summary>
    /// On success cloud_buff gets a copy of the data, and cloud_load_ver gets the little-endian
    /// version in its first four bytes (0x1F,0,0,0 gives 31). Empty or null data still counts as
    /// success, with cloud_load_ver -1 and a 4-byte zero header; get_cloud_data_ver later reports
    /// that as version 30. A failed load gives flag 2.
    /// </summary>
    public void OnStateLoaded(bool success, int slot, byte[] data) {
        int a,b;
        sbyte[] temp_by=new sbyte[4];
        if (success) {
	        cloud_buff=null;
            b=0;
            if (data!=null && data.Length>0) {
                cloud_buff=new byte[data.Length];
                for(a=0;a<data.Length;a++) cloud_buff[a]=data[a];
	            temp_by[0]=(sbyte)cloud_buff[0];
	            temp_by[1]=(sbyte)cloud_buff[1];
	            temp_by[2]=(sbyte)cloud_buff[2];
	            temp_by[3]=(sbyte)cloud_buff[3];
            	b=cloud_buff[0]&0xff;
            	b|=(cloud_buff[1]&0xff)<<8;
            	b|=(cloud_buff[2]&0xff)<<16;
            	b|=(cloud_buff[3]&0xff)<<24;
                cloud_load_ver=b;
            } else {
                cloud_load_ver=-1;
                cloud_buff=new byte[4];
	            cloud_buff[0]=0x00;
	            cloud_buff[1]=0x00;
	            cloud_buff[2]=0x00;
	            cloud_buff[3]=0x00;
            }
	        cloud_save_load_flg=1;
        } else {
	        cloud_save_load_flg=2;
        }
    }

    /// <summary>
    /// Flag 1 lets cloud_ctrl finish the upload under mode 2. Flag 8 sends it to the retry case.
    /// </summary>
    public void OnStateSaved(bool success, int slot) {
		if (success) {
			cloud_save_load_flg=1;
		} else {
			cloud_save_load_flg=8;
		}
    }

	/// <summary>
	/// Mode -1 returns a bitmask of the non-zero slots: slot 0 gives 1 and slot 1 gives 2, so {2,0}
	/// gives 1. Mode 0 or 1 returns that slot's raw value. A read that does not return 2 bytes
	/// gives 0.
	/// </summary>
	public int get_synch_flg(gameSystem game_system,int mode) {
		int a;
		sbyte[] temp=new sbyte[2];
		if (game_system.getRecordName(game_system.gameLibWork, "gpg_sync_flg", temp, 2)==2) {
			if (mode==-1) {
				a=0;
				if (temp[0]!=0) a|=1;
				if (temp[1]!=0) a|=2;
				return a;
			}
			return temp[mode];
		} 
		return 0;
    }

	public void set_synch_flg(gameSystem game_system,int mode, int num) {
		sbyte[] temp=new sbyte[2];
		temp[0]=0;
		temp[1]=0;
		temp[mode]=(sbyte)num;
		game_system.setRecordName(game_system.gameLibWork, "gpg_sync_flg", temp, 2);
    }
	
	/// <summary>
	/// Returns stored slot 0, or -1 when the record cannot be read. In that case a default of 1 is
	/// written first, and the re-entry guard stops set_opt_use_flg from recursing back here.
	/// </summary>
	public int get_opt_use_flg(gameSystem game_system) {
		int a;
		sbyte[] temp=new sbyte[2];
		a=0;
		if (game_system.getRecordName(game_system.gameLibWork, "gpg_opt_use_flg", temp, 2)==2) {
			a=temp[0];
		} else {
			a=-1;
			set_opt_use_flg(game_system,1);
		}
		return a;
    }

	/// <summary>
	/// 0 when cloud saving is permanently disabled, otherwise the stored option, which is -1 on a
	/// first read.
	/// </summary>
	public int get_opt_use_flg_full(gameSystem game_system) {
		int temp=get_forever_flg( game_system);
		if (temp==1) return 0;
		temp=get_opt_use_flg(game_system);
		return temp;
    }

	/// <summary>
	/// Value 2 is stored as 1, but when the previous value was not 1 it also requests a server
	/// version check through chk_update. Value 0 also turns auto-save off. The old value is read
	/// before the write so the comparison sees the previous setting. Nested calls return at once
	/// through the static guard.
	/// </summary>
	public void set_opt_use_flg(gameSystem game_system,int num) {
        int opt;
		sbyte[] temp=new sbyte[2];
		if (set_opt_use_flg_exec == 1) return;
		set_opt_use_flg_exec=1;
		temp[0]=0;
		temp[1]=0;
		if (num==2) {
			temp[0]=1;
		} else temp[0]=(sbyte)num;
        opt=get_opt_use_flg(game_system);
		game_system.setRecordName(game_system.gameLibWork, "gpg_opt_use_flg", temp, 2);
		if (num==0) {
			set_auto_save_flg(game_system,0);
		} else { 
			if (opt!=1 && num==2) chk_update(game_system);
		}
		set_opt_use_flg_exec=0;

    }
	
	/// <summary>
	/// Stores the local version as 4 little-endian bytes under "gpg_version" and mirrors it in
	/// final_local_version.
	/// </summary>
	public void set_cloud_data_ver(gameSystem game_system,int ver) {
		sbyte[] temp=new sbyte[4];
		final_local_version=ver;
		temp[0]=(sbyte)(ver&0xff);
		temp[1]=(sbyte)((ver>>8)&0xff);
		temp[2]=(sbyte)((ver>>16)&0xff);
		temp[3]=(sbyte)((ver>>24)&0xff);
		game_system.setRecordName(game_system.gameLibWork, "gpg_version", temp, 4);
    }
	
	/// <summary>
	/// Any mode other than -1 returns the server version from the last load, or 30 when none was
	/// found. Mode -1 returns the stored local version with 30 as a floor, so a stored 12 reads as
	/// 30. Both sides therefore start from 30 before any upload.
	/// </summary>
	public int get_cloud_data_ver(gameSystem game_system,int mode) {
		int a=-1;
		sbyte[] temp=new sbyte[4];
		if (mode!=-1) {
			if (cloud_load_ver!=-1) {
				final_server_version=cloud_load_ver;
			} else final_server_version=30;
			a=final_server_version;
		} else {
			if (game_system.getRecordName(game_system.gameLibWork, "gpg_version", temp, 4)==4) {
				a=(int)temp[0]&0xff;
				a|=((int)temp[1]&0xff)<<8;
				a|=((int)temp[2]&0xff)<<16;
				a|=((int)temp[3]&0xff)<<24;
				if (a<30) a=30;
                sys_cloud_data_ver=a;
			} else {
				a=30;
			}
			final_local_version=a;
		}
		return a;
	}

	/// <summary>
	/// Update (2) makes the next cloud_ctrl call apply cloud_buff, which still holds the data from
	/// the version-check load that raised this question.
	/// </summary>
	private void dialog_cloud_update_chk(int ans) {
		if (ans==2) {
			cloud_save_load_mode=5;
          	cloud_save_load_flg=1;
          	next_synch_chk_flg=0;
		}
	}

	/// <summary>
	/// Raises cloud_update_flg, which cloud_update_chk hands out once.
	/// </summary>
	private void dialog_update_finish(int ans) {
        cloud_update_flg=1;
	}

	/// <summary>
	/// Each call first writes pending setting changes, then advances the state in
	/// cloud_save_load_flg. It returns 1 when that flag was not idle on this call.
	/// </summary>
	public int cloud_ctrl(gameSystem game_system) {
		int exec=0;
		if (auto_save_flg==2) {
			auto_save_flg=1;
			set_auto_save_flg(game_system,1);
		}
		// never_use_flg -2 (a cloud save was accepted) clears the permanent-disable record.
		// ema_never_use_flg 1 or never_use_flg 2 (the user confirmed Disable) sets it, and -1 just
		// loads it.
		if (never_use_flg==-2) {
			never_use_flg=0;
			set_forever_flg(game_system,0);
		}
		if (ema_never_use_flg==1 || never_use_flg==2) {
			ema_never_use_flg=0;
			never_use_flg=1;
			set_forever_flg(game_system,1);
		} else if (never_use_flg==-1) {
			if (get_forever_flg(game_system)==1) never_use_flg=1; else never_use_flg=0;
		}
        if (cloud_save_load_flg!=-1) {
            exec=1;
            switch (cloud_save_load_flg) {
            // 7 waits for OnStateSaved. 3 and 4 only add a one-call delay before 5 and 6.
            case 7:
                break;
            case 3:
                cloud_save_load_flg=5;
                break;
            case 4:
                cloud_save_load_flg=6;
                break;
            // Starts the sync version check by loading slot 0 under mode 4, or tells the user
            // Google Play cannot be reached.
            case 5:
                cloud_save_load_flg=-1;
	            if (status_chk()==1) {
                    cloud_save_load_mode=4;
                    load_cloud(0); 
				} else {
					if (japan) dialog_req("GooglePlayサービスと通信できません。","","","","","OK","",action_cloud_end);
					else dialog_req("Unable to connect to GooglePlay.","",
						"","","","OK","",action_cloud_end);
                }
                break;
            case 6:
                game_load_exec(game_system);
                cloud_save_load_flg=-1;
                break;
            // Success. cloud_save_load_mode says which operation finished.
            case 1:
                // Applies the downloaded data and raises cloud_update_load_agp. When a save
                // happened this session (sys_game_save), the closing button raises
                // cloud_update_flg for the return to title.
                if (cloud_save_load_mode==5) {
		          	game_load_exec(game_system);
        	      	cloud_save_load_flg=-1;
        	      	cloud_update_load_agp=1;
					if (sys_game_save!=0) {
						if (japan) dialog_req("更新終了しました。","(タイトルに戻ります。)","OK","","","","",dialog_update_finish);
						else dialog_req("Update complete.","(Return to title)","OK","","","","",dialog_update_finish);
					} else {
						if (japan) dialog_req("更新終了しました。","継続してプレイ下さい","OK","","","","",null);
						else dialog_req("Update complete.","Please continue playing.","OK","","","","",null);
                    }
				} else if (cloud_save_load_mode==4) {
					int temp_ver=get_cloud_data_ver(game_system,-1);
					int temp_ver2=get_cloud_data_ver(game_system,0);
					if (temp_ver2>30 && temp_ver2>temp_ver) {
						if (sys_game_save!=0) {
							if (japan) dialog_req(string.Empty,"サーバ上に既に更新されたセーブデータが\n存在します。\n \nクラウドセーブを利用するためには\nセーブデータを同期する必要があります。\n同期するとローカルのセーブデータは上書き\nされます。\n(サーバのデータをロードすると、一度タイトル\nに戻ります。)"
								,"更新しない","更新する","","","",dialog_cloud_update_chk);
							else dialog_req(string.Empty,"Newer save data already exists on the server.\n \nIn order to use cloud saving, the save data must be\nsynced.\n \nSyncing will cause the local data to be overwritten.\n \n(After loading the server data, the game will return to the title screen.)"
								,"Do not update","Update","","","",dialog_cloud_update_chk);
			                    next_synch_chk_flg=1;
			            } else {
							if (japan) dialog_req(string.Empty,"サーバ上に既に更新されたセーブデータが\n存在します。\n \nクラウドセーブを利用するためには\nセーブデータを同期する必要があります。\n同期するとローカルのセーブデータは上書き\nされます。"
								,"更新しない","更新する","","","",dialog_cloud_update_chk);
							else dialog_req(string.Empty,"Newer save data already exists on the server.\n \nIn order to use cloud saving, the save data must be\nsynced.\n \nSyncing will cause the local data to be overwritten."
								,"Do not update","Update","","","",dialog_cloud_update_chk);
			                    next_synch_chk_flg=1;
			            }
					}
                    cloud_save_load_flg=-1;
                } else if (cloud_save_load_mode==3) {
					if (get_cloud_data_ver(game_system,0)<save_cloud_ver) {
						cloud_save_load_mode=2;
                        cloud_save_load_flg=-1;
						retry_cnt=0;
						save_cloud(0,null,0,2,0);
					} else {
						if (sys_game_save!=0) {
							if (japan) dialog_req(string.Empty,"サーバ上に既に更新されたセーブデータが\n存在します。\n \nクラウドセーブを利用するためには\nセーブデータを同期する必要があります。\n同期するとローカルのセーブデータは上書き\nされます。\n(サーバのデータをロードすると、一度タイトル\nに戻ります。)"
								,"更新しない","更新する","","","",dialog_cloud_update_chk);
							else dialog_req(string.Empty,"Newer save data already exists on the server.\n \nIn order to use cloud saving, the save data must be\nsynced.\n \nSyncing will cause the local data to be overwritten."
								,"Do not update","Update","","","",dialog_cloud_update_chk);
			                   next_synch_chk_flg=1;
			            }
                        cloud_save_load_flg=-1; 
			            last_save_status_set(-1);
		            }
                } else if (cloud_save_load_mode==2) {
						last_save_status_set(1);
						if (japan) dialog_req(string.Empty,"クラウドの保存が終了しました"
						,"OK","","","","",null);
						else dialog_req(string.Empty,"Cloud save complete.","OK","","","","",null);
						cloud_save_load_flg=-1; 
						if (after_server_init!=0) after_server_init=0; else set_cloud_data_ver(game_system,save_cloud_ver);
                } else {
					cloud_save_load_flg=-1; 
		          	game_load_exec(game_system);
				}
				break;
            // A failed load. Under mode 3 the upload goes ahead without the version check;
            // otherwise an error is shown.
            case 2:
                cloud_save_load_flg=-1; 
                last_save_status_set(-1);
                if (cloud_save_load_mode==3) {
					cloud_save_load_mode=2;
					save_cloud(0,null,0,2,0);
				} else {
					if (japan) dialog_req(string.Empty,"クラウドの保存でエラーが発生しました"
						,"OK","","","","",null);
					else dialog_req(string.Empty,"An error occurred while attempting to cloud save."
						,"OK","","","","",null);
				}
                break;
            // Upload failure. The first two failures retry (retry_cnt 0 to 1, then 1 to 2), and
            // the third becomes a failure through flag 2 on the next call.
            case 8:
                if (retry_cnt<2) {
                    retry_cnt++;
                    cloud_save_load_mode=2;
                    cloud_save_load_flg=7; 
                    // The retry sends the prepared buffer again through the mode 2 upload.
                    save_cloud_exec(save_cloud_ver,save_cloud_work,save_cloud_len,2,save_cloud_box);
				} else {
                	cloud_save_load_flg=2;
				}
                break;
            }
        }
		return exec;
	}

	/// <summary>
	/// Returns 1 when the save was started and 0 when not signed in. Mode 0 goes straight to
	/// save_cloud's unchecked path. Any other mode sets mode 3, so cloud_ctrl compares the load
	/// result before the upload.
	/// </summary>
	public int cloud_save(sbyte[] w, int len,int ver,int mode) {
        int exec=0;
		if (cloud_buff!=null) {
            cloud_buff=null;
        }
        if (status_chk()==1) {
			if (mode==0) {
				cloud_save_load_mode=2;
                cloud_save_load_flg=-1;
            	save_cloud(ver,w,len,0,0);
			} else {
				cloud_save_load_mode=3;
                cloud_save_load_flg=-1;
            	save_cloud(ver,w,len,1,0);
			}
            exec=1;
        }
		return exec;
	}
	
	/// <summary>
	/// Splits cloud_buff after its 4-byte header into ten 6144-byte records, record b starting at 4
	/// + b*6144 (record 2 at 12292). Copying stops at the end of cloud_buff. Returns how many
	/// setRecord calls reported more than 0. The server version is then stored as the local one, so
	/// later checks see both sides equal.
	/// </summary>
	public int game_load_exec(gameSystem game_system) {
		int a,b,temp,temp_c,temp_d,temp_cloud_data_ver;
		sbyte[] temp_work;
		int one_save_work = 6144;
		int loading = 0;
		temp_work=new sbyte[one_save_work];
		loading = 0;
		for (a = 0; a < one_save_work; a++) temp_work[a] = 0;
		temp_d = 0;
		for (b = 0; b < 10; b++) {
			for (a = 0, temp = 4 + b * one_save_work; a < one_save_work && temp < cloud_buff.Length; a++, temp++) { 
				temp_work[a]=(sbyte)cloud_buff[temp];
			}
			temp_c=game_system.setRecord(game_system.gameLibWork,b,temp_work,temp_work.Length);
			if (temp_c>0) loading++;
		}
        temp_cloud_data_ver=get_cloud_data_ver(game_system,0);
        set_cloud_data_ver(game_system,temp_cloud_data_ver);
		temp_work=null;
		return loading;
	}

	/// <summary>
	/// Answer to the "Do not use" confirmation. Cancel (1) asks the enable-or-disable question
	/// again in the wording for save_dialog_mode. Any other answer requests the permanent disable,
	/// which cloud_ctrl writes, and drops the pending save data.
	/// </summary>
	private void kakin_final_ans(int num){
		last_save_status_set(-1);
        if (num==1) {
			if (save_dialog_mode==1) {
				if (japan) dialog_req(string.Empty,"アプリ内課金を行うためには、クラウド\nセーブを有効にする必要があります。\n \nクラウドセーブを利用せずにアプリ内\n課金をご利用いただく場合は、クラウド\nセーブを無効にする必要があります。\n \nクラウドセーブを利用しますか？\n \n※「無効にする」を選択すると、今後\nこのアプリではクラウドセーブを利用\nする事が出来なくなります。",
						"キャンセル","無効にする","利用する","","",new Action<int>(cloud_save_ask));
				else dialog_req(string.Empty,"In order to conduct in-game transactions,\ncloud saving must be enabled.\n \nWhen using in-game transactions without cloud saving,\nit must be disabled.\n \nUse cloud saving?\n \n※Selecting ”Disable”will disable cloud saving in\nthe application.",
						"Cancel","Disable","Use","","",new Action<int>(cloud_save_ask));
			} else {
				if (japan) dialog_req(string.Empty,"ポイントの利用を行うには、クラウド\nセーブを有効にする必要があります。\n \nクラウドセーブを利用せずにアプリ内\n課金をご利用いただく場合は、クラウド\nセーブを無効にする必要があります。\n \nクラウドセーブを利用しますか？\n \n※「無効にする」を選択すると、今後\nこのアプリではクラウドセーブを利用\nする事が出来なくなります。",
						"キャンセル","無効にする","利用する","","",new Action<int>(cloud_save_ask));
				else dialog_req(string.Empty,"In order to use points, cloud saving must\nbe enabled.\n \nWhen using in-game transactions without cloud saving,\nit must be disabled.\n \nUse cloud saving?\n \n※Selecting ”Disable”will disable cloud saving in\nthe application.",
						"Cancel","Disable","Use","","",new Action<int>(cloud_save_ask));
			}
        } else {
            ema_never_use_flg=1;
            never_use_flg=2; 
            save_cloud_buff_work=null;
        }
	}

    /// <summary>
    /// Use (3) starts a checked cloud save at the local version plus one. If the user is not signed
    /// in, purchase and points saves explain that sign-in is needed and record -1; a started save
    /// requests clearing the permanent disable. Disable (2) asks for confirmation, and Cancel (1)
    /// records -1. Use and Cancel drop the pending data, which save_cloud has already copied.
    /// </summary>
    private void cloud_save_ask(int num) {
	    if (num==3) {
			if (cloud_save(save_cloud_buff_work,save_cloud_buff_work.Length,
				sys_cloud_data_ver+1,1)==0) {
				if (save_dialog_mode!=0) {
			       	if (save_dialog_mode==1) { 
						if (japan) dialog_req(string.Empty,"アプリ内課金を行うためには、クラウド\nセーブを有効にする必要があります。\nGoogle+にログインし、再度お試しください。"
						,"","","","OK","",null);
						else dialog_req(string.Empty,"In order to conduct in-game transactions,cloud saving must\nbe enabled.\n \nWhen using in-game transactions without cloud saving"
						,"","","","OK","",null);
					} else {
						if (japan) dialog_req(string.Empty,"ポイントの利用を行うには、クラウド\nセーブを有効にする必要があります。\nGoogle+にログインし、再度お試しください。"
						,"","","","OK","",null);
						else dialog_req(string.Empty,"In order to use points, cloud saving must\nbe enabled.\n \nWhen using in-game transactions without cloud saving,\nit must be disabled."
						,"","","","OK","",null);
					}
					last_save_status_set(-1);
				}
			} else {
	            never_use_flg=-2;
            }
            save_cloud_buff_work=null;
        } else if (num==2) {
			if (japan) dialog_req(string.Empty,"今後このアプリではクラウドセーブを\n利用する事ができなくなりますが、\nよろしいですか？",
				"キャンセル","利用しない","","","",kakin_final_ans);
			else dialog_req(string.Empty,"This application will be unable to use cloud saving\nin the future.\n \nIs that okay?",
				"Cancel","Do not use","","","",kakin_final_ans);
        } else if (num==1) {
            last_save_status_set(-1);
            save_cloud_buff_work=null;
        }
    }


    /// <summary>
    /// Calls save_item_make, then collects ten records of up to 6144 bytes each into a zeroed
    /// 61440-byte buffer. It refreshes the local version and auto-save setting, marks a save this
    /// session and sets the status to 0. mode becomes save_dialog_mode: 0 plain, 1 purchase, other
    /// values points. The save starts at once unless mode is non-zero and the permanent-disable
    /// record was never written; then the user is asked first. Always returns 0.
    /// </summary>
    public int  game_save_all(gameSystem game_system,int mode) {
		sbyte[] temp_work;
		int one_save_work = 6144;
		int a;
        int temp,b,temp_c,temp_cloud_data_ver;
        int temp_save_flg=0;

		MonoSingleton<ModalDialog>.Instance.clr_chk_flg();
		save_cloud_buff_work=null;
		save_cloud_buff_work=new sbyte[one_save_work*10];
		temp_work=new sbyte[one_save_work];
		save_cloud_work=null;
		for(a=0;a<one_save_work;a++) temp_work[a]=0;
		for(a=0;a<one_save_work*10;a++) save_cloud_buff_work[a]=0;
		temp=0;
		game_system.save_item_make(game_system.gameLibWork);
		for(a=0; a<10; a++) {
			temp_c=game_system.getRecord(game_system.gameLibWork,a,temp_work, temp_work.Length);
			for(b=0;b<temp_c;b++) {
				save_cloud_buff_work[a*one_save_work+b]=temp_work[b];
			}
		}
        if (sys_cloud_data_ver<30) sys_cloud_data_ver=30;
        sys_cloud_data_ver=get_cloud_data_ver(game_system,-1);
        dialog_flg_wait=14;
        sys_game_save=1; 
		auto_save_flg=get_auto_save_flg(game_system);
		save_dialog_mode=mode;
        temp_save_flg=1;
        if (save_dialog_mode!=0 && get_forever_flg(game_system)==-1){
        	temp_save_flg=0;
			if (save_dialog_mode==1) { 
				if (japan) dialog_req(string.Empty,"アプリ内課金を行うためには、クラウド\nセーブを有効にする必要があります。\n \nクラウドセーブを利用せずにアプリ内\n課金をご利用いただく場合は、クラウド\nセーブを無効にする必要があります。\n \nクラウドセーブを利用しますか？\n \n※「無効にする」を選択すると、今後\nこのアプリではクラウドセーブを利用\nする事が出来なくなります。",
					"キャンセル","無効にする","利用する","","",new Action<int>(cloud_save_ask));
				else dialog_req(string.Empty,"In order to conduct in-game transactions,\ncloud saving must be enabled.\n \nWhen using in-game transactions without cloud saving,\nit must be disabled.\n \nUse cloud saving?\n \n※Selecting ”Disable”will disable cloud saving in\nthe application.",
					"Cancel","Disable","Use","","",new Action<int>(cloud_save_ask));
			} else {
				if (japan) dialog_req(string.Empty,"ポイントの利用を行うには、クラウド\nセーブを有効にする必要があります。\n \nクラウドセーブを利用せずにアプリ内\n課金をご利用いただく場合は、クラウド\nセーブを無効にする必要があります。\n \nクラウドセーブを利用しますか？\n \n※「無効にする」を選択すると、今後\nこのアプリではクラウドセーブを利用\nする事が出来なくなります。",
					"キャンセル","無効にする","利用する","","",new Action<int>(cloud_save_ask));
				else dialog_req(string.Empty,"In order to use points, cloud saving must\nbe enabled.\n \nWhen using in-game transactions without cloud saving,\nit must be disabled.\n \nUse cloud saving?\n \n※Selecting ”Disable”will disable cloud saving in\nthe application.",
					"Cancel","Disable","Use","","",new Action<int>(cloud_save_ask));
			}
        }

		last_save_status_set(0);
        if (temp_save_flg !=0) cloud_save_ask(3);
		temp_work=null;
		return 0;
	}

	/// <summary>
	/// -1 declined or failed, 0 in progress, 1 uploaded, as set along the save path.
	/// </summary>
	public int last_save_status_get() {
        return last_cloud_save_status;
    }

    public void last_save_status_set(int num) {
        last_cloud_save_status=num;
    }

	private void action_logout_chk(int ans) {
		if (ans==2) sign_out();
	}
	private void action_login_chk(int ans) {
		if (ans==2) sign_in();
	}
	/// <summary>
	/// Offers logout when signed in and login otherwise. Only button 2 acts.
	/// </summary>
	public void gplay_login_dialog() {
		if (status_chk()!=0) {
			if (japan) dialog_req(string.Empty,"GooglePlayゲームサービスからログアウトしますか？","#ログアウトしない","ログアウトする","","","",action_logout_chk);
			else dialog_req(string.Empty,"Logout of GooglePlay?","#Do not logout","Logout","","","",action_logout_chk);
		} else {
			if (japan) dialog_req(string.Empty,"GooglePlayゲームサービスにログインしますか？","#ログインしない","ログインする","","","",action_login_chk);
			else dialog_req(string.Empty,"Login to GooglePlay?","#Do not login","Login","","","",action_login_chk);
        }
	}
	
	public void set_forever_flg(gameSystem game_system,int num) {
		sbyte[] temp=new sbyte[2];
		temp[0]=(sbyte)num;
		temp[1]=0;
		game_system.setRecordName(game_system.gameLibWork, "gpg_forever_flg", temp, 2);
    }
	
	/// <summary>
	/// -1 when the record cannot be read, 1 when slot 0 is non-zero, otherwise 0.
	/// </summary>
	public int get_forever_flg(gameSystem game_system) {
		int a=-1;
		sbyte[] temp=new sbyte[2];
		if (game_system.getRecordName(game_system.gameLibWork, "gpg_forever_flg", temp, 2)==2) {
			a=0;
			if (temp[0]!=0) a=1;
		}
		return a;
	}
	
	public void set_auto_save_flg(gameSystem game_system,int num) {
		sbyte[] temp=new sbyte[2];
		temp[0]=(sbyte)num;
		temp[1]=0;
		game_system.setRecordName(game_system.gameLibWork, "gpg_auto_save_flg", temp, 2);
    }
	
	/// <summary>
	/// A missing record is created as 0 and read as 0.
	/// </summary>
	private int get_auto_save_flg(gameSystem game_system) {
		int a=-1;
		sbyte[] temp=new sbyte[2];
		if (game_system.getRecordName(game_system.gameLibWork, "gpg_auto_save_flg", temp, 2)==2) {
			a=0;
			if (temp[0]!=0) a=1;
		} else {
			set_auto_save_flg( game_system,0);
			a=0;
    	}
		return a;
    }
	
	/// <summary>
	/// Requests the server version check from ctrl's idle step.
	/// </summary>
	public void chk_update(gameSystem game_system) {
		next_synch_chk_flg=0;
		next_sync_flg=2;
	}
	
	/// <summary>
	/// Read-and-clear, so each raised flag is reported only once.
	/// </summary>
	public int cloud_update_chk() {
		int a=cloud_update_flg;
		cloud_update_flg=0;
		return a;
	}
	 
	public int cloud_update_chk_agp() {
        if (cloud_update_load_agp!=0) {
            cloud_update_load_agp=0;
            return 1;
        }
        return 0;
	}
}
