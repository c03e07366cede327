/*
 * Plays the game's sound through the five channel AudioSources that AudioTable.init creates, so
 * snd_init must run before any call that touches a channel. snd_table_set registers the name
 * table, snd_table_trans then loads sound effects and registered voices into slot array data, and
 * the request methods put those clips on channels. The BGM clip is instead loaded on every
 * request. snd_drv_ctrl, called once per frame, steps the BGM fade-in and clears the voice busy
 * flag when a voice ends. snd_drv_pause freezes both the channels and that per-frame work.
 */
using UnityEngine;

namespace Slb {

	/// <summary>
	/// The game's sound driver over the AudioSources of AudioTable: BGM, sound effects on
	/// channels 1..3 and one voice channel. Sound effects sit in slots 0..SeMax-1 and voices in
	/// slots SeMax..SeMax2-1 (voice n in slot SeMax+n); the BGM is read when requested.
	/// </summary>
	public class SndDrv {
		// サウンドファイルのフォルダ（Assets/Resources 以下）
		public const string SND_DIR = "sound/";

		/// <summary>
		/// Stays 0 until snd_init; while it is 0, vol_set only stores the volumes and snd_drv_ctrl
		/// does nothing.
		/// </summary>
		public static int init_flg;
		// 鳴っている BGM 番号（-1＝なし）
		public static int old_bgm_no = -1;
		// 外部から読み込んだボイス（voice_req(-1) で再生）
		public static AudioClip voice_data;

		private static string[][] snd_tbl;
		private static string[][] voi_tbl;
		private static int[] tbl_top = new int[3];
		/// <summary>
		/// Indexed by slot: 0..SeMax-1 hold sound effects and SeMax..SeMax2-1 hold voices.
		/// </summary>
		private static AudioClip[] data = new AudioClip[Glb.Def.SeMax2];
		/// <summary>
		/// Marks the voice slots that voi_trans should load.
		/// </summary>
		private static bool[] voi_set = new bool[Glb.Def.SeMax2];
		private static AudioClip voice_name_data;
		private static float bgm_vol = 1f;
		private static float se_vol = 1f;
		private static float voi_vol = 1f;
		private static int fade_cnt;
		private static int fade_max;
		private static int pause_flg;
		private static int voi_busy;

		//--------------------------------------
		// 初期化
		//--------------------------------------
		public static void snd_init() {
			AudioTable.init();
			old_bgm_no = -1;
			fade_cnt = 0;
			fade_max = 0;
			pause_flg = 0;
			voi_busy = 0;
			init_flg = 1;
		}

		/// <summary>
		/// Registers the sound table. The tops give the entry of each row that request number 0
		/// reads (BGM, sound effect, voice).
		/// </summary>
		public static void snd_table_set(string[][] tbl, int bgm_top, int se_top, int voi_top) {
			// Voices read this same table until voi_table_set replaces it.
			snd_tbl = tbl;
			voi_tbl = tbl;
			tbl_top[AudioTable.TBL_BGM] = bgm_top;
			tbl_top[AudioTable.TBL_SE] = se_top;
			tbl_top[AudioTable.TBL_VOICE] = voi_top;
		}

		private static AudioClip clip_load(string[][] tbl, int row, int no) {
			// The row's top is added before the bounds check, so no counts from that offset. For
			// example, with voi_top 0, voice 36 reads entry 36, "sound/voi_036".
			no += tbl_top[row];
			if (tbl == null || no < 0 || no >= tbl[row].Length) {
				return null;
			}
			return Resources.Load(tbl[row][no]) as AudioClip;
		}

		// 効果音と登録済みボイスを読み込む
		public static void snd_table_trans() {
			for (int ii = 0; ii < Glb.Def.SeMax; ii++) {
				// Only empty slots are loaded, so calling this again keeps the clips that are
				// already loaded.
				if (data[ii] == null) {
					data[ii] = clip_load(snd_tbl, AudioTable.TBL_SE, ii);
				}
			}
			voi_trans();
		}

		// 全チャンネル停止してデータ解放（ボイスの登録は残し、次の snd_table_trans で読み直す）
		public static void snd_table_release() {
			for (int ii = 0; ii < AudioTable.CH_MAX; ii++) {
				AudioSource src = AudioTable.ch_obj[ii].GetComponent<AudioSource>();
				src.Stop();
				src.clip = null;
			}
			// voi_set is left as it is, so the next snd_table_trans reloads every registered
			// voice.
			for (int ii = 0; ii < Glb.Def.SeMax2; ii++) {
				data[ii] = null;
			}
			voice_name_data = null;
			old_bgm_no = -1;
			fade_max = 0;
			voi_busy = 0;
		}

		// スロット１つを解放（ボイスは登録も消す）
		public static void snd_dat_release(int no) {
			if (no >= 0 && no < Glb.Def.SeMax2) {
				data[no] = null;
				// This clears the registration for any slot, so a released voice is not reloaded
				// by voi_trans.
				voi_set[no] = false;
			}
		}

		//--------------------------------------
		// ボイス登録・読み込み
		//--------------------------------------
		// ボイス no から cnt 個を登録（読み込みは voi_trans）
		public static void voi_table_set(string[][] tbl, int no, int cnt) {
			voi_tbl = tbl;
			for (int ii = 0; ii < cnt; ii++) {
				// Voice no+ii goes to slot SeMax+no+ii. For example, no 36 with cnt 2 marks slots
				// 71 and 72, and indices outside the voice range are skipped.
				int slot = Glb.Def.SeMax + no + ii;
				if (slot >= Glb.Def.SeMax && slot < Glb.Def.SeMax2) {
					voi_set[slot] = true;
				}
			}
		}

		public static void voi_trans() {
			for (int ii = Glb.Def.SeMax; ii < Glb.Def.SeMax2; ii++) {
				if (voi_set[ii] && data[ii] == null) {
					data[ii] = clip_load(voi_tbl, AudioTable.TBL_VOICE, ii - Glb.Def.SeMax);
				}
			}
		}

		// 名前指定でボイスを読み込む（voice_req(-2) で再生）
		public static void voi_trans_name(string name) {
			// This bypasses the table and is played only through voice_req(-2).
			voice_name_data = Resources.Load(SND_DIR + name) as AudioClip;
		}

		//--------------------------------------
		// 再生要求
		//--------------------------------------
		public static void bgm_req(int no) {
			// 同じ曲が鳴っていれば最初からやり直さない
			if (no == old_bgm_no && AudioTable.ch_obj[AudioTable.CH_BGM].GetComponent<AudioSource>().isPlaying) {
				return;
			}
			bgm_play(no, 0);
		}

		// ポーズ復帰：BGM no を fade フレームかけてフェードインしながら再開
		public static void snd_resume(int no, int fade) {
			bgm_play(no, fade);
		}

		private static void bgm_play(int no, int fade) {
			AudioSource src = AudioTable.ch_obj[AudioTable.CH_BGM].GetComponent<AudioSource>();
			src.Stop();
			// The BGM is loaded here on every play, not cached in data.
			src.clip = clip_load(snd_tbl, AudioTable.TBL_BGM, no);
			src.loop = true;
			fade_cnt = 0;
			// With fade 0 the volume is full at once. Otherwise the volume starts at 0 and
			// snd_drv_ctrl raises it one step per frame.
			fade_max = fade;
			src.volume = bgm_vol_get();
			src.Play();
			old_bgm_no = no;
		}

		// 効果音 no をチャンネル ch で鳴らす（ch が CH_BGM なら BGM を止めて鳴らす）
		public static void se_req(int no, int ch) {
			// Only slots below SeMax can play here, so voices never reach a sound effect channel.
			if (no < 0 || no >= Glb.Def.SeMax || ch < 0 || ch > AudioTable.CH_SE_MAX) {
				return;
			}
			AudioSource src = AudioTable.ch_obj[ch].GetComponent<AudioSource>();
			src.Stop();
			src.clip = data[no];
			src.loop = false;
			if (ch == AudioTable.CH_BGM) {
				// Clearing old_bgm_no makes the next bgm_req restart the BGM, even with the same
				// number.
				old_bgm_no = -1;
				fade_max = 0;
				src.volume = bgm_vol;
			} else {
				src.volume = se_vol;
			}
			src.Play();
		}

		// ch 停止（-1 は効果音チャンネル全部、CH_BGM は BGM）
		public static void se_stop(int ch) {
			if (ch == -1) {
				// Channel 4, the voice channel, is left alone here and rejected below; voice_stop
				// handles it.
				for (int ii = AudioTable.CH_BGM + 1; ii <= AudioTable.CH_SE_MAX; ii++) {
					AudioTable.ch_obj[ii].GetComponent<AudioSource>().Stop();
				}
				return;
			}
			if (ch < 0 || ch > AudioTable.CH_SE_MAX) {
				return;
			}
			AudioTable.ch_obj[ch].GetComponent<AudioSource>().Stop();
			if (ch == AudioTable.CH_BGM) {
				old_bgm_no = -1;
				fade_max = 0;
			}
		}

		// ボイス再生（-1＝voice_data、-2＝voi_trans_name で読んだもの、それ以外は登録済みボイス番号）
		public static void voice_req(int no) {
			AudioClip clip;
			if (no == -1) {
				clip = voice_data;
			} else if (no == -2) {
				clip = voice_name_data;
			} else if (no >= 0 && no < Glb.Def.SeMax2 - Glb.Def.SeMax) {
				clip = data[Glb.Def.SeMax + no];
			} else {
				clip = null;
			}
			AudioSource src = AudioTable.ch_obj[AudioTable.CH_VOICE].GetComponent<AudioSource>();
			src.Stop();
			src.clip = clip;
			src.loop = false;
			src.volume = voi_vol;
			voi_busy = 0;
			if (clip != null) {
				src.Play();
				voi_busy = 1;
			}
		}

		public static void voice_stop() {
			AudioTable.ch_obj[AudioTable.CH_VOICE].GetComponent<AudioSource>().Stop();
			voi_busy = 0;
		}

		// ボイス再生中なら 1（鳴り終わったら空きにする）
		public static int voice_play_chk() {
			// A paused source reports that it is not playing, so the pause check keeps the busy
			// flag through a pause.
			if (voi_busy != 0 && pause_flg == 0 && !AudioTable.ch_obj[AudioTable.CH_VOICE].GetComponent<AudioSource>().isPlaying) {
				voi_busy = 0;
			}
			return voi_busy;
		}

		//--------------------------------------
		// 音量・毎フレーム処理・ポーズ
		//--------------------------------------
		// BGM・効果音・ボイスの音量（0..1、負の値は変更なし）
		public static void vol_set(float bgm, float se, float voi) {
			if (bgm >= 0f) {
				bgm_vol = bgm;
			}
			if (se >= 0f) {
				se_vol = se;
			}
			if (voi >= 0f) {
				voi_vol = voi;
			}
			if (init_flg == 0) {
				return;
			}
			// The BGM takes the faded value, so changing the volume during a fade does not jump
			// the BGM to full.
			AudioTable.ch_obj[AudioTable.CH_BGM].GetComponent<AudioSource>().volume = bgm_vol_get();
			for (int ii = AudioTable.CH_BGM + 1; ii <= AudioTable.CH_SE_MAX; ii++) {
				AudioTable.ch_obj[ii].GetComponent<AudioSource>().volume = se_vol;
			}
			AudioTable.ch_obj[AudioTable.CH_VOICE].GetComponent<AudioSource>().volume = voi_vol;
		}

		private static float bgm_vol_get() {
			if (fade_max > 0) {
				// bgm_vol is a float, so the division keeps fractions. For example, 0.8 * 15 / 30
				// gives 0.4.
				return bgm_vol * fade_cnt / fade_max;
			}
			return bgm_vol;
		}

		public static void snd_drv_ctrl() {
			// Returning while paused also stops the fade from counting.
			if (init_flg == 0 || pause_flg != 0) {
				return;
			}
			// フェードイン
			if (fade_max > 0) {
				fade_cnt++;
				if (fade_cnt >= fade_max) {
					// Setting fade_max to 0 makes bgm_vol_get return the full bgm_vol. A 30-frame
					// fade therefore reaches full volume on its 30th call.
					fade_max = 0;
				}
				AudioTable.ch_obj[AudioTable.CH_BGM].GetComponent<AudioSource>().volume = bgm_vol_get();
			}
			voice_play_chk();
		}

		// 1＝全チャンネル一時停止、0＝再開
		public static void snd_drv_pause(int flg) {
			pause_flg = flg;
			for (int ii = 0; ii < AudioTable.CH_MAX; ii++) {
				AudioSource src = AudioTable.ch_obj[ii].GetComponent<AudioSource>();
				if (flg != 0) {
					src.Pause();
				} else {
					src.UnPause();
				}
			}
		}
	}
}
