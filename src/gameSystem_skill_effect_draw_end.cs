/*
 * Applies a skill's outcome to one target slot once the skill's effect animation has finished,
 * reading the skill's row in skill_data_tbl through app.skillIdxSta. After early exits for
 * enemy-wide effects, dead targets and a still-playing effect, it branches on skill column 2.
 * Values up to 8 run the two effect slots in columns 8 and 9, then a steal, and for values up to 7
 * the damage calculation, drains and follow-up effects. Values 9 and 10 run recovery and support
 * effects. The branches write into shared battle state on app, such as btl_pha, attack_hit_flg,
 * dam_keep_tbl, status flags and counters, and queue the numbers shown through dam_draw_req with a
 * growing display offset. A shared MISS section runs last for paths that armed it, Attack_Target
 * is set on each path that gets past the effect-playing check without returning early, and
 * dam_eff_type is returned.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class gameSystem
{
           
    /// <summary>
    /// Returns dam_eff_type. It is 0 from the early exits, 1 from the defeat return, and otherwise
    /// the last of 0 to 3 that the branches left in it. idx is saved and restored around the effect
    /// steps, and nothing in between reassigns it, so Attack_Target gets the slot the method was
    /// called with.
    /// </summary>
    private int skill_effect_draw_end(GameLib app, int idx)
    {
        // Holds the raw damage as a long for the column 7 percentage step, so the product is
        // formed before the cast back to int.
        long damage_temp = 0;
        // Keeps the target slot for the recovery branch, which restores idx from it before the
        // move request and ref_dam_set.
        int steal_idx = 0;
        // Extra display delay added to the offsets of the numbers shown for this target. It stays
        // 0 unless the target is the actor itself and the reflect stagger applies.
        int dam_late = 0;
        // Scratch value that the branches reuse as an amount, a percentage, a chance, a random
        // slot or a queue position. Each branch sets it before reading it.
        int state_flg = 0;
        // Second scratch value, used for random draws, for the negative floor of the stun code and
        // for the target's EP in code 181.
        int sataus_flg_add = 0;
        // Display offset handed to the stat and number display calls. Damage skills start it at 7,
        // and many shown changes raise it by 8 or reset it to 8 so that later numbers on the same
        // target appear after earlier ones. It is not reset between the two effect passes.
        int eff_type = 0;
        // The value this method returns. The offensive loop turns it into 1 at the end of a pass
        // unless it is 2 or nodmg_flg is set. The support loop has no such step.
        int dam_eff_type = 0;
        // Amount dealt to the target by a drain skill, kept while btl_damage_point is overwritten
        // by the actor's gain.
        int drain_dam;
        // Party model index used to pick the hurt voice; it can be swapped for another voice set
        // below.
        int voice_chr;
        // k counts the two effect passes and i is the skill column read in the current pass, 8 and
        // then 9. j is the loop index in the inferno and queue-shift code.
        int i, k, j;
        // Arms the MISS display. In the offensive loop it is cleared at the end of each pass.
        // Outside the loop, a true value that reaches the end selects the shared MISS section.
        bool msg_set_flg = false;
        // Once set, nothing in this call clears it, so it also blocks the hurt animation and the
        // change to 1 in the column 9 pass.
        bool nodmg_flg = false;
        //敵全体スキル演出終了
        if (app.btlemyTime != 0 && shared_data.btl_act_que_tbl[0] >= shared_data.btl_ply_max)
        {
            // Nothing is applied while btlemyTime is non-zero and the actor at the head of the
            // action queue is an enemy slot; enemy slots start at btl_ply_max. Attack_Target is
            // left unchanged.
            return 0;
        }
        // && binds tighter than ||, so this reads as two separate exits. The first is a dead enemy
        // target when skill column 8 is not one of the two revival codes (KEY_DIR_8, 92). The
        // second is a column 9 of KEY_DIR_MAX while chr_move_flg is still set.
        if ((app.btl_chr_hp[idx] <= 0 && idx >= shared_data.btl_ply_max) && ( skill_data_tbl[app.skillIdxSta][8] != KEY_DIR_8 && skill_data_tbl[app.skillIdxSta][8] != 92) ||
            (skill_data_tbl[app.skillIdxSta][9] == KEY_DIR_MAX && app.chr_move_flg)
            )
        {
            // Both exits return before any battle state is touched, so the caller can skip this
            // target with nothing to undo.
            return 0;
        }

        // Work is done only once no effect animation is tracked (battle_efe_idx -1) or its entry
        // in efe_buff_data_efe_no is -1 or 165. Otherwise the method returns 0 and leaves
        // Attack_Target untouched, so the caller can run it again on a later frame.
        if (app.battle_efe_idx == -1 || shared_data.efe_buff_data_efe_no[(int)app.battle_efe_idx] == -1 || shared_data.efe_buff_data_efe_no[(int)app.battle_efe_idx] == 165)
        {
            //戦闘不能中の味方に対して回復系スキル
            if (app.btl_chr_hp[idx] <= 0 && skill_data_tbl[app.skillIdxSta][8] != KEY_DIR_8 && skill_data_tbl[app.skillIdxSta][8] != 92)
            {
                // Revival codes KEY_DIR_8 and 92 are the only effects that may act on a dead
                // target. Anything else on a dead target is a MISS.
                dam_draw_req(app, idx, 0, 0, 10, 0);//MISS表記
                // msg_set_flg is still false here, so the shared MISS section is skipped,
                // Attack_Target is recorded and the method returns 0.
                app.btl_pha = KEY_DIR_20;//ダメージ表示終了
            }
            else
            {
                // A target with any bit of the 17301504 mask in btl_chr_flg is unaffected. Effect
                // code 140 only lands on targets without btl_chr_flg2 bit value 4, and code 126
                // only on targets with it. Every failure falls through to ref_dam_set and the MISS
                // display.
                if ((app.btl_chr_flg[idx] & 17301504) == 0
                    && ((app.btl_chr_flg2[idx] & 4) == 0 || skill_data_tbl[app.skillIdxSta][8] != 140)
                    && ((app.btl_chr_flg2[idx] & 4) != 0 || skill_data_tbl[app.skillIdxSta][8] != 126))
                {
                    // Starts at 0 for each target; only the reflect stagger below makes it
                    // non-zero.
                    dam_late = 0;
                    // Only hits that land back on the actor itself are staggered. While
                    // reflect_cnt is non-zero and not below reflect_cnt_keep, each such hit takes
                    // the current keep as its delay and raises the keep by 5. For example,
                    // reflect_cnt 12 gives delays 0, 5, 10 and then stops once the keep reaches
                    // 15.
                    if (idx == shared_data.btl_act_que_tbl[0])
                    {
                        if (app.reflect_cnt != 0 && app.reflect_cnt >= app.reflect_cnt_keep)
                        {
                            dam_late = app.reflect_cnt_keep;
                            app.reflect_cnt_keep += 5;
                        }
                    }
                    // Codes KEY_DIR_29 and 135 bypass ace_shade_chk. For any other code, a
                    // non-zero result from it routes to the MISS path.
                    if (skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_29 || skill_data_tbl[app.skillIdxSta][8] == 135
                    || ace_shade_chk(app, idx) == 0)
                    {
                        // Skill column 2 up to 8 is the offensive path; 9 and 10 are the recovery
                        // path further down. Within this path, up to 7 also gets the damage
                        // calculation after the effects, and exactly 8 gets the hurt animation at
                        // the end of each effect pass.
                        if (skill_data_tbl[app.skillIdxSta][2] <= 8)
                        {
                            // The target slot is saved and restored after the effects and the
                            // steal, before damage is worked out.
                            int work_idx = idx;
                            msg_set_flg = false;
                            dam_eff_type = 0;
                            // Default hurt timing for this target. Several random outcomes set it
                            // to 0 when they show a gain or a message instead of a hit.
                            app.dam_ani_time = 4;
                            // Both animation timers start at 7. The damage step later sets
                            // btlaniTime to 8, a drain sets both to 6, and a defeat sets
                            // btlaniTime to 0.
                            app.btlaniTime = app.startbtlaniTime = 7;
                            //ステータス降下
                            app.btl_chr_flg[(int)shared_data.btl_act_que_tbl[0]] &= ~(1 << 2);
                            //二回行動解除
                            app.btl_chr_flg2[(int)shared_data.btl_act_que_tbl[0]] &= ~0x200;
                            if (skill_data_tbl[app.skillIdxSta][2] <= 7)
                            {
                                // Damage skills begin their display offset at 7, so effect numbers
                                // follow the damage timing. Pure effect skills (column 2 of 8)
                                // begin at 0.
                                eff_type = 7;//内部値を変更させる
                            }
                            // This column 3 and column 2 test marks skills aimed at the opposing
                            // side. The same test guards the damage step, and the final MISS
                            // section uses it with 8 added to the excluded column 3 values. Keep
                            // all three in step.
                            if (skill_data_tbl[app.skillIdxSta][3] != KEY_DIR_1 && skill_data_tbl[app.skillIdxSta][3] != KEY_DIR_3 && skill_data_tbl[app.skillIdxSta][3] != 11 && skill_data_tbl[app.skillIdxSta][3] != 6 && skill_data_tbl[app.skillIdxSta][2] != 1)
                            {
                                // btl_chr_def of -1, or btl_chr_flg bit 30, blocks every effect in
                                // both slots. Bit 30 is the flag set by support effect KEY_DIR_21
                                // when column 11 is 0.
                                if (app.btl_chr_def[idx] != -1 && (app.btl_chr_flg[idx] & (1 << 30)) == 0)
                                {
                                    // Runs once for skill column 8 and once for column 9, the two
                                    // effect slots. attack_hit_flg is cleared at the start of each
                                    // pass, so a MISS can show for either slot on its own.
                                    for (k = 0; k < 2; k++)
                                    {
                                        // eff_type, dam_eff_type and nodmg_flg carry over from the
                                        // column 8 pass into the column 9 pass. Only
                                        // attack_hit_flg and btl_pha are reset at the start of a
                                        // pass.
                                        i = 8 + k;
                                        app.attack_hit_flg = false;
                                        // Reset on every pass, so a btl_pha set by the column 8
                                        // effect is overwritten when column 9 is processed.
                                        app.btl_pha = KEY_DIR_20;
                                        // Codes 9 and 11 hand the status kind and column 11 to
                                        // kyoutuu_stat_set without setting attack_hit_flg here.
                                        // Whether the armed MISS shows therefore depends on what
                                        // that call leaves in attack_hit_flg.
                                        if (skill_data_tbl[app.skillIdxSta][i] == 9)
                                        {
                                            // msg_set_flg arms the per-pass MISS display. It only
                                            // shows if attack_hit_flg is still false when the pass
                                            // ends.
                                            msg_set_flg = true;
                                            // Arguments are the status kind, a change of 0, column
                                            // 11 as the value, the current offset and 0. Codes 4
                                            // to 7 instead pass a negative change and 1.
                                            kyoutuu_stat_set(app, idx, 9, 0, skill_data_tbl[app.skillIdxSta][11], eff_type, 0);
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 11)
                                        {
                                            msg_set_flg = true;
                                            kyoutuu_stat_set(app, idx, 11, 0, skill_data_tbl[app.skillIdxSta][11], eff_type, 0);
                                            // The flag is set even when the status call did not
                                            // take hold.
                                            app.btl_chr_flg[idx] |= (1 << 18);
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == KEY_DIR_1)
                                        {//防御アップ
                                            msg_set_flg = true;

                                            state_flg = skill_data_tbl[app.skillIdxSta][11];
                                            // When column KEY_DIR_1 is 99, the amount comes from
                                            // column KEY_DIR_0 instead of column 11. The same
                                            // switch appears for codes 4, 6, 7 and support code 2.
                                            if (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 99)
                                            {//空を射抜く皇矢_２戦目はこちら
                                                state_flg = skill_data_tbl[app.skillIdxSta][KEY_DIR_0];
                                            }
                                            // The KEY_DIR_1 status call leaves eff_type unchanged
                                            // and sets no hit flag itself.
                                            kyoutuu_stat_set(app, idx, KEY_DIR_1, 0, state_flg, eff_type, 0);
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 167)
                                        {//ガチャドラン（ステータスをランダムで上げまくる）
                                            // Marked as landed up front, so an outcome that is not
                                            // applied below shows no MISS.
                                            app.attack_hit_flg = true;
                                            // Outcomes below 9 only apply to party targets.
                                            // Outcomes from 9 up to KEY_DIR_4 - 1 only apply to
                                            // enemy targets. KEY_DIR_4 and above apply to any
                                            // target. A mismatch does nothing and also suppresses
                                            // the hurt animation.
                                            if ((app.rand_inori_no < 9 && idx < shared_data.btl_ply_max) ||
                                                (app.rand_inori_no >= 9 && app.rand_inori_no < KEY_DIR_4 && idx >= shared_data.btl_ply_max) ||
                                                app.rand_inori_no >= KEY_DIR_4
                                                )
                                            {
                                                // rand_inori_no is not drawn here; it must already
                                                // hold the outcome when this runs. A value with no
                                                // case label changes nothing but the hit flag set
                                                // above.
                                                switch (app.rand_inori_no)
                                                {
                                                    case 0:
                                                    case 9:
                                                    case 16:
                                                        // Gains play no hurt timing. The dam_eff_type of 2
                                                        // set below also keeps the hurt animation from
                                                        // playing at the end of the pass.
                                                        app.dam_ani_time = 0;
                                                        // A positive amount is a gain. Kind 0 is HP and kind
                                                        // 1 is EP, as in the random recovery code 222.
                                                        dam_draw_req(app, idx, 9999, 0, 14, dam_late + eff_type);
                                                        dam_eff_type = 2;//ステータスアップを上書き
                                                        break;
                                                    case 1:
                                                        app.dam_ani_time = 0;
                                                        // Outcome 1 shows only the EP gain, with the same
                                                        // amount and display type as the EP half of outcomes
                                                        // 2 and 17.
                                                        dam_draw_req(app, idx, 999, 1, 14, dam_late + eff_type);
                                                        dam_eff_type = 2;//ステータスアップを上書き
                                                        break;
                                                    case 2:
                                                    case 17:
                                                        app.dam_ani_time = 0;
                                                        dam_draw_req(app, idx, 9999, 0, 14, dam_late + eff_type);
                                                        // The EP number is shown 14 after the HP number so
                                                        // the two do not overlap.
                                                        dam_draw_req(app, idx, 999, 1, 14, dam_late + eff_type + 14);
                                                        dam_eff_type = 2;//ステータスアップを上書き
                                                        break;
                                                    case 4:
                                                        // btl_chr_flg2 bit 25 marks a target that has
                                                        // already shrunk. A repeat skips the scale request
                                                        // and counter, but it still sets the flag.
                                                        if ((app.btl_chr_flg2[idx] & (1 << 25)) == 0)
                                                        {
                                                            // Same shrink sequence as skill code KEY_DIR_14
                                                            // further down: a scale request, a log line and a
                                                            // KEY_DIR_15 counter via stat_counter_set with 3 and
                                                            // 8.
                                                            btl_chr_scale_req_set(app, idx, KEY_DIR_18, KEY_DIR_18, 0);
                                                            // The japan flag picks the Japanese or English log
                                                            // line. Every message in this method passes
                                                            // KEY_DIR_18 as the last argument except the frenzy
                                                            // message of support code 149.
                                                            if (japan)
                                                            {
                                                                btl_msg_log_set(app, "体が小さくなってしまった･･･", string.Empty, KEY_DIR_18);
                                                            }
                                                            else
                                                            {
                                                                btl_msg_log_set(app, "Shrunk down!", string.Empty, KEY_DIR_18);
                                                            }
                                                            stat_counter_set(app, idx, KEY_DIR_15, 3, 8);
                                                        }
                                                        btl_chr_flg_set2(app, idx, (1 << 25));
                                                        // A shrink counts as a hit, so while nodmg_flg is
                                                        // clear the hurt animation can play at the end of
                                                        // the pass.
                                                        dam_eff_type = 1;
                                                        break;
                                                    case 11:
                                                        // dam_eff_type 0 survives the pass because nodmg_flg
                                                        // is set below, so this outcome gives 0 unless a
                                                        // later step assigns another value.
                                                        dam_eff_type = 0;
                                                        if (japan)
                                                        {
                                                            btl_msg_log_set(app, "なにもおこらなかった･･", string.Empty, KEY_DIR_18);
                                                        }
                                                        else
                                                        {
                                                            btl_msg_log_set(app, "Nothing happened...", string.Empty, KEY_DIR_18);
                                                        }
                                                        nodmg_flg = true;
                                                        break;
                                                    case 3:
                                                    case 10:
                                                        para_all_up_set(app, idx, KEY_DIR_ANA_ALL, dam_late + eff_type);
                                                        app.dam_ani_time = 0;
                                                        dam_eff_type = 2;//ステータスアップを上書き
                                                        break;
                                                    case 5:
                                                    case 12:
                                                    case 18:
                                                        // Starts at 0 and becomes 1 only if the countdown is
                                                        // applied.
                                                        dam_eff_type = 0;
                                                        // On enemy targets this only applies while
                                                        // btl_esc_flg is set; otherwise a MISS is shown. The
                                                        // same gate appears on every outcome that sets HP or
                                                        // HP-related state directly.
                                                        if (app.btl_esc_flg || idx < shared_data.btl_ply_max)
                                                        {
                                                            // Countdown of 3 plus srnd % 3, which is 3 to 5 when
                                                            // srnd is non-negative.
                                                            dcount_dat_set(app, idx, 3 + (srnd(app) % 3));
                                                            // The countdown counts as a hit, so the hurt
                                                            // animation can follow while nodmg_flg is clear.
                                                            dam_eff_type = 1;
                                                            if (japan)
                                                            {
                                                                btl_msg_log_set(app, "戦闘不能カウントダウンが付与された･･", string.Empty, KEY_DIR_18);
                                                            }
                                                            else
                                                            {
                                                                btl_msg_log_set(app, "Count down started...", string.Empty, KEY_DIR_18);
                                                            }
                                                        }
                                                        else if (app.rand_inori_no == KEY_DIR_0)
                                                        {
                                                            if (japan)
                                                            {
                                                                btl_msg_log_set(app, "なにもおこらなかった･･", string.Empty, KEY_DIR_18);
                                                            }
                                                            else
                                                            {
                                                                btl_msg_log_set(app, "Nothing happened...", string.Empty, KEY_DIR_18);
                                                            }
                                                            nodmg_flg = true;
                                                        }
                                                        else
                                                        {
                                                            dam_draw_req(app, idx, 0, 0, 14, dam_late + eff_type);
                                                            nodmg_flg = true;
                                                        }
                                                        break;
                                                    case 6:
                                                    case 13:
                                                    case 19:
                                                        // Marked as a hit before the damage is known, so the
                                                        // hurt animation can play even if the hit deals
                                                        // nothing.
                                                        dam_eff_type = 1;
                                                        // A fixed 9000-point hit. The combo count only rises
                                                        // if something was actually dealt.
                                                        app.btl_damage_point = dam_draw_req_sub(app, idx, 9000, dam_late + eff_type, 0);
                                                        if (app.btl_damage_point != 0)
                                                        {
                                                            //コンボ加算
                                                            skl_combo_num_add(app, shared_data.btl_act_que_tbl[0]);
                                                        }
                                                        // dam_keep_tbl is compared with current HP to count
                                                        // overkills, so it holds damage queued against the
                                                        // target. The value returned for the hit has its
                                                        // sign flipped before it is added.
                                                        app.dam_keep_tbl[idx] += app.btl_damage_point * -1;
                                                        break;
                                                    case 23:
                                                        if (app.btl_esc_flg || idx < shared_data.btl_ply_max)
                                                        {
                                                            // dam_limit_flg is raised only around this one call
                                                            // and must be lowered again afterwards.
                                                            app.dam_limit_flg = true;
                                                            // Deals HP - 1 so that exactly 1 remains: 250 HP
                                                            // takes 249. If HP is already 1, or damage already
                                                            // queued reaches HP - 1, a zero hit is shown
                                                            // instead.
                                                            if (app.btl_chr_hp_write[idx] > 1 && (app.btl_chr_hp[idx] - 1) > app.dam_keep_tbl[idx] )
                                                            {
                                                                // The last argument is KEY_DIR_10 here, in outcome
                                                                // 20 and on the half-damage hit below. The fixed
                                                                // 9000 hit and ordinary hits pass 0.
                                                                app.btl_damage_point = dam_draw_req_sub(app, idx, app.btl_chr_hp_write[idx] - 1, dam_late + eff_type, KEY_DIR_10);
                                                            }
                                                            else
                                                            {
                                                                // A zero hit still goes through dam_draw_req_sub,
                                                                // and whatever it returns is still added to
                                                                // dam_keep_tbl below.
                                                                app.btl_damage_point = dam_draw_req_sub(app, idx, 0, dam_late + eff_type, KEY_DIR_10);
                                                            }
                                                            app.dam_limit_flg = false;
                                                            if (japan)
                                                            {
                                                                btl_msg_log_set(app, "HPが1になった･･", string.Empty, KEY_DIR_18);
                                                            }
                                                            else
                                                            {
                                                                btl_msg_log_set(app, "HP reduced to 1...", string.Empty, KEY_DIR_18);
                                                            }
                                                            app.dam_keep_tbl[idx] += app.btl_damage_point * -1;
                                                        }
                                                        else
                                                        {
                                                            dam_draw_req(app, idx, 0, 0, 14, dam_late + eff_type);
                                                            nodmg_flg = true;
                                                        }
                                                        // Set to 1 in both branches. On the zero-number
                                                        // branch nodmg_flg keeps the animation from playing,
                                                        // and 1 stays as the pass result.
                                                        dam_eff_type = 1;
                                                        break;
                                                    case 24:
                                                        //アシストゲージプラス
                                                        if (player_num_get(app) > 4)
                                                        {
                                                            // The increase goes through tr_gauge_add with
                                                            // KEY_DIR_18. Outcome 25 instead subtracts
                                                            // KEY_DIR_18 from scr_hensu[393] directly.
                                                            tr_gauge_add(app, KEY_DIR_18);
                                                            if (japan)
                                                            {
                                                                btl_msg_log_set(app, "アシストゲージが増加した！", string.Empty, KEY_DIR_18);
                                                            }
                                                            else
                                                            {
                                                                btl_msg_log_set(app, "Assist gauge increased!", string.Empty, KEY_DIR_18);
                                                            }
                                                            dam_eff_type = 2;//ステータスアップを上書き
                                                        }
                                                        else
                                                        {
                                                            if (japan)
                                                            {
                                                                btl_msg_log_set(app, "なにもおこらなかった･･", string.Empty, KEY_DIR_18);
                                                            }
                                                            else
                                                            {
                                                                btl_msg_log_set(app, "Nothing happened...", string.Empty, KEY_DIR_18);
                                                            }
                                                            app.dam_ani_time = 0;
                                                            nodmg_flg = true;
                                                        }
                                                        app.dam_ani_time = 0;
                                                        // Outcomes 24 to 28 call btl_target_reset after
                                                        // their message; the outcomes that act on the target
                                                        // itself do not.
                                                        btl_target_reset(app);
                                                        break;
                                                    case 25:
                                                        //アシストゲージマイナス
                                                        if (player_num_get(app) > 4)
                                                        {
                                                            // The decrease is written straight to scr_hensu[393]
                                                            // instead of going through tr_gauge_add.
                                                            app.scr_hensu[393] -= KEY_DIR_18;
                                                            if (japan)
                                                            {
                                                                btl_msg_log_set(app, "アシストゲージが減少した･･･", string.Empty, KEY_DIR_18);
                                                            }
                                                            else
                                                            {
                                                                btl_msg_log_set(app, "Assist gauge decreased...", string.Empty, KEY_DIR_18);
                                                            }
                                                            dam_eff_type = 1;
                                                        }
                                                        else
                                                        {
                                                            if (japan)
                                                            {
                                                                btl_msg_log_set(app, "なにもおこらなかった･･", string.Empty, KEY_DIR_18);
                                                            }
                                                            else
                                                            {
                                                                btl_msg_log_set(app, "Nothing happened...", string.Empty, KEY_DIR_18);
                                                            }
                                                            app.dam_ani_time = 0;
                                                            nodmg_flg = true;
                                                        }
                                                        // nodmg_flg is set in both branches, so a gauge loss
                                                        // never plays the hurt animation.
                                                        nodmg_flg = true;
                                                        app.dam_ani_time = 0;
                                                        btl_target_reset(app);
                                                        break;
                                                    case 20:
                                                        if (app.btl_esc_flg || idx < shared_data.btl_ply_max)
                                                        {
                                                            // dam_limit_flg brackets this hit exactly as in
                                                            // outcome 23.
                                                            app.dam_limit_flg = true;
                                                            if (app.btl_chr_hp_write[idx] > 1)
                                                            {
                                                                // Integer division rounds the damage down, so an odd
                                                                // HP keeps the larger half: 251 takes 125 and leaves
                                                                // 126.
                                                                app.btl_damage_point = dam_draw_req_sub(app, idx, app.btl_chr_hp_write[idx] / 2, dam_late + eff_type, KEY_DIR_10);
                                                            }
                                                            else
                                                            {
                                                                app.btl_damage_point = dam_draw_req_sub(app, idx, 0, dam_late + eff_type, KEY_DIR_10);
                                                            }
                                                            app.dam_limit_flg = false;
                                                            if (japan)
                                                            {
                                                                btl_msg_log_set(app, "HPが半分になった･･", string.Empty, KEY_DIR_18);
                                                            }
                                                            else
                                                            {
                                                                btl_msg_log_set(app, "HP halved...", string.Empty, KEY_DIR_18);
                                                            }
                                                            app.dam_keep_tbl[idx] += app.btl_damage_point * -1;
                                                        }
                                                        else
                                                        {
                                                            dam_draw_req(app, idx, 0, 0, 14, dam_late + eff_type);
                                                            nodmg_flg = true;
                                                        }
                                                        dam_eff_type = 1;
                                                        break;
                                                    case 7:
                                                    case 15:
                                                    case 21:
                                                        // The same as support effect KEY_DIR_20: ref_ere_del
                                                        // runs before btl_chr_flg bit 14 is set, with
                                                        // counter 14 for 5 to 8.
                                                        ref_ere_del(app, idx);
                                                        app.attack_hit_flg = true;
                                                        btl_chr_flg_set(app, idx, (1 << 14));
                                                        stat_counter_set(app, idx, 14, 5, 8);
                                                        // Counts as a status-up result, so no hurt animation
                                                        // plays.
                                                        dam_eff_type = 2;//ステータスアップを上書き
                                                        if (japan)
                                                        {
                                                            btl_msg_log_set(app, "エナジ技無効化効果付与", string.Empty, KEY_DIR_18);
                                                        }
                                                        else
                                                        {
                                                            btl_msg_log_set(app, "Energi effects nullified...", string.Empty, KEY_DIR_18);
                                                        }
                                                        break;
                                                    case 8:
                                                    case 22:
                                                        if (app.btl_esc_flg || idx < shared_data.btl_ply_max)
                                                        {
                                                            app.attack_hit_flg = true;
                                                            // Bit 0x100 is cleared before 0x800 is set, so the
                                                            // target cannot hold both.
                                                            app.btl_chr_flg2[idx] &= ~0x100;//反撃解除
                                                            app.btl_chr_flg2[idx] |= 0x800;//自動化状態に
                                                            // Counter KEY_DIR_11 with 99 and 99, the same call
                                                            // that the frenzy support code 149 makes.
                                                            stat_counter_set(app, idx, KEY_DIR_11, 99, 99);

                                                        }
                                                        else
                                                        {
                                                            dam_draw_req(app, idx, 0, 0, 14, dam_late + eff_type);
                                                            nodmg_flg = true;
                                                        }
                                                        // This message is logged in both branches, including
                                                        // the one that shows a MISS.
                                                        if (japan)
                                                        {
                                                            btl_msg_log_set(app, "操作不能状態になった･･", string.Empty, KEY_DIR_18);
                                                        }
                                                        else
                                                        {
                                                            btl_msg_log_set(app, "Lost sense of control...", string.Empty, KEY_DIR_18);
                                                        }
                                                        // The 0 set here only lasts if nodmg_flg is set.
                                                        // After the successful branch, the end of the pass
                                                        // turns it into 1.
                                                        dam_eff_type = 0;
                                                        break;
                                                    case 14:
                                                        // Only while btl_esc_flg is set. Every enemy leaves,
                                                        // btl_pha becomes 4 and btl_all_esc_flg is raised.
                                                        if (app.btl_esc_flg)
                                                        {
                                                            // btl_pha is set to 4. Nothing later in this method
                                                            // overwrites it, because the case returns.
                                                            app.btl_pha = 4;
                                                            if (japan)
                                                            {
                                                                btl_msg_log_set(app, "この世のものとは思えぬ踊りに驚き", "敵は逃げ出した", KEY_DIR_18);
                                                            }
                                                            else
                                                            {
                                                                btl_msg_log_set(app, "Began doing an unworldly dance!", "The enemy fled!", KEY_DIR_18);
                                                            }
                                                            // Turns a forward-facing enemy model around once.
                                                            // Enemy models are addressed as 8 + enemy index.
                                                            if (app.btl_chr_vector[idx] == 0)
                                                            {
                                                                // btl_chr_vector 1 records the turned model, so a
                                                                // second flee on the same enemy does not rotate it
                                                                // again while the value stays 1.
                                                                app.btl_chr_vector[idx] = 1;
                                                                M_postRotate2(8 + idx - shared_data.btl_ply_max, 0, 180, 0);
                                                            }
                                                            // btl_effect KEY_DIR_9 and btl_all_esc_flg are both
                                                            // raised for the flee.
                                                            app.btl_effect = KEY_DIR_9;
                                                            app.btl_all_esc_flg = true;
                                                        }
                                                        else
                                                        {
                                                            if (japan)
                                                            {
                                                                btl_msg_log_set(app, "なにもおこらなかった･･", string.Empty, KEY_DIR_18);
                                                            }
                                                            else
                                                            {
                                                                btl_msg_log_set(app, "Nothing happened...", string.Empty, KEY_DIR_18);
                                                            }
                                                            nodmg_flg = true;
                                                        }
                                                        app.dam_ani_time = 0;
                                                        // Returns 0 at once, so the per-pass MISS check, the
                                                        // animation and Attack_Target are all skipped for
                                                        // this outcome.
                                                        return 0;
                                                    case 26:
                                                        dam_eff_type = 2;//ステータスアップを上書き
                                                        if (japan)
                                                        {
                                                            btl_msg_log_set(app, "獲得経験値が増加する！", string.Empty, KEY_DIR_18);
                                                        }
                                                        else
                                                        {
                                                            btl_msg_log_set(app, "Experience up!", string.Empty, KEY_DIR_18);
                                                        }
                                                        // The random outcome sets get_exp_late /
                                                        // get_gold_late to 4. Support codes 94 and 177 use
                                                        // the separate get_exp_late2 / get_gold_late2 fields
                                                        // with 2.
                                                        app.get_exp_late = 4;
                                                        app.dam_ani_time = 0;
                                                        btl_target_reset(app);
                                                        break;
                                                    case 27:
                                                        dam_eff_type = 2;//ステータスアップを上書き
                                                        if (japan)
                                                        {
                                                            btl_msg_log_set(app, "獲得GOLDが増加する！", string.Empty, KEY_DIR_18);
                                                        }
                                                        else
                                                        {
                                                            btl_msg_log_set(app, "Gold up!", string.Empty, KEY_DIR_18);
                                                        }
                                                        // Same pattern as outcome 26, but for gold.
                                                        app.get_gold_late = 4;
                                                        app.dam_ani_time = 0;
                                                        btl_target_reset(app);
                                                        break;
                                                    case 28:
                                                        // Outcome 28 only logs, resets the target and blocks
                                                        // the animation. nodmg_flg keeps dam_eff_type at 0.
                                                        dam_eff_type = 0;
                                                        if (japan)
                                                        {
                                                            btl_msg_log_set(app, "なにもおこらなかった･･", string.Empty, KEY_DIR_18);
                                                        }
                                                        else
                                                        {
                                                            btl_msg_log_set(app, "Nothing happened...", string.Empty, KEY_DIR_18);
                                                        }
                                                        app.dam_ani_time = 0;
                                                        btl_target_reset(app);
                                                        nodmg_flg = true;
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                // An outcome outside the target's range leaves no
                                                // effect and no animation.
                                                app.dam_ani_time = 0;
                                                // nodmg_flg also keeps dam_eff_type as it was and
                                                // blocks the animation in the column 9 pass.
                                                nodmg_flg = true;
                                            }
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 101)
                                        {//レッドショット
                                            // all_stat_set takes column 11 and column KEY_DIR_0.
                                            // No hit flag is set here, so the MISS armed next
                                            // depends on what all_stat_set leaves in
                                            // attack_hit_flg.
                                            all_stat_set(app, idx, skill_data_tbl[app.skillIdxSta][11], skill_data_tbl[app.skillIdxSta][KEY_DIR_0]);
                                            msg_set_flg = true;
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 99)
                                        {//殲骸弓_ヤマトタケルとか
                                            // Marked as landed before any check. Only the
                                            // protected and gated cases below clear it again to
                                            // show a MISS.
                                            app.attack_hit_flg = true;

                                            if (app.btl_esc_flg || idx < shared_data.btl_ply_max)
                                            {
                                                // btl_chr_flg bit 26 protects the target, which
                                                // leads to a MISS. Otherwise a roll below column
                                                // KEY_DIR_0 starts a countdown of column 11 turns,
                                                // plus 0 to 2 when column KEY_DIR_1 is 99. A failed
                                                // roll shows nothing, because the hit was already
                                                // marked.
                                                if ((app.btl_chr_flg[idx] & (1 << 26)) == 0)
                                                {
                                                    // srnd % 100 is compared with column KEY_DIR_0 as a
                                                    // percent chance, so a column value of 30 lands on
                                                    // draws 0 to 29.
                                                    if (srnd(app) % 100 < skill_data_tbl[app.skillIdxSta][KEY_DIR_0])
                                                    {
                                                        state_flg = skill_data_tbl[app.skillIdxSta][11];
                                                        if (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 99)
                                                        {
                                                            // Adds 0, 1 or 2 when srnd is non-negative, so
                                                            // column 11 of 3 gives 3 to 5 turns.
                                                            state_flg += srnd(app) % 3;
                                                        }
                                                        // dcount_dat_set starts the countdown with the final
                                                        // turn count.
                                                        dcount_dat_set(app, idx, state_flg);
                                                    }
                                                }
                                                else
                                                {
                                                    // Protected target: the MISS is armed and the hit
                                                    // mark withdrawn.
                                                    msg_set_flg = true;
                                                    app.attack_hit_flg = false;
                                                }
                                            }
                                            else
                                            {
                                                msg_set_flg = true;
                                                app.attack_hit_flg = false;
                                            }

                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 195)
                                        {//根幹を成す力を封じる
                                            // msg_set_flg is armed before the gate, so an enemy
                                            // target while btl_esc_flg is clear gets the MISS.
                                            msg_set_flg = true;
                                            if (app.btl_esc_flg || idx < shared_data.btl_ply_max)
                                            {
                                                // The hit is marked before the roll, so no MISS
                                                // follows whichever resource drops.
                                                app.attack_hit_flg = true;
                                                // A roll below KEY_DIR_ANA_ALL sets HP to 1;
                                                // otherwise EP is set to 1.
                                                if (srnd(app) % 100 < KEY_DIR_ANA_ALL)
                                                {
                                                    // HP is written directly to both btl_chr_hp and
                                                    // btl_chr_hp_write, with no number shown.
                                                    app.btl_chr_hp[idx] = 1;
                                                    app.btl_chr_hp_write[idx] = 1;
                                                    // For party slots, the new HP is mirrored into
                                                    // scr_hensu at 394 plus the slot's entry in
                                                    // scr_hensu[269 + idx]. EP uses 410 plus the same
                                                    // entry. Enemy slots have no mirror.
                                                    if (idx < shared_data.btl_ply_max)
                                                        app.scr_hensu[394 + app.scr_hensu[269 + idx]] = (short)app.btl_chr_hp[idx];
                                                    if (japan)
                                                    {
                                                        btl_msg_log_set(app, "HPが1になった･･", string.Empty, KEY_DIR_18);
                                                    }
                                                    else
                                                    {
                                                        btl_msg_log_set(app, "HP reduced to 1...", string.Empty, KEY_DIR_18);
                                                    }
                                                }
                                                else
                                                {
                                                    // EP is written directly in the same way as HP
                                                    // above.
                                                    app.btl_chr_sp[idx] = 1;
                                                    app.btl_chr_sp_write[idx] = 1;
                                                    if (idx < shared_data.btl_ply_max)
                                                        app.scr_hensu[410 + app.scr_hensu[269 + idx]] = (short)app.btl_chr_sp[idx];
                                                    if (japan)
                                                    {
                                                        btl_msg_log_set2(app, "EPが1になった･･", KEY_DIR_18);
                                                    }
                                                    else
                                                    {
                                                        btl_msg_log_set2(app, "EP reduced to 1...", KEY_DIR_18);
                                                    }
                                                }
                                            }
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 116)
                                        {//タージュ封印
                                            // As with code 195, the MISS is armed before the gate.
                                            msg_set_flg = true;
                                            if (app.btl_esc_flg || idx < shared_data.btl_ply_max)
                                            {
                                                app.attack_hit_flg = true;
                                                // When column 7 is 0, HP and EP are halved with a
                                                // floor of 1: 7 becomes 3, and 1 stays 1 rather than
                                                // 0. Any other column 7 value sets both to 1.
                                                if (skill_data_tbl[app.skillIdxSta][7] == 0)
                                                {
                                                    app.btl_chr_hp[idx] = (short)(app.btl_chr_hp[idx] / 2);
                                                    if (app.btl_chr_hp[idx] == 0) app.btl_chr_hp[idx] = 1;
                                                    app.btl_chr_hp_write[idx] = app.btl_chr_hp[idx];
                                                    app.btl_chr_sp[idx] = (short)(app.btl_chr_sp[idx] / 2);
                                                    if (app.btl_chr_sp[idx] == 0) app.btl_chr_sp[idx] = 1;
                                                    app.btl_chr_sp_write[idx] = app.btl_chr_sp[idx];
                                                    if (japan)
                                                    {
                                                        btl_msg_log_set(app, "HP･EPが半減した･･", string.Empty, KEY_DIR_18);
                                                    }
                                                    else
                                                    {
                                                        btl_msg_log_set(app, "HP & EP halved...", string.Empty, KEY_DIR_18);
                                                    }
                                                }
                                                else
                                                {
                                                    app.btl_chr_hp[idx] = 1;
                                                    app.btl_chr_hp_write[idx] = app.btl_chr_hp[idx];
                                                    app.btl_chr_sp[idx] = 1;
                                                    app.btl_chr_sp_write[idx] = 1;
                                                    if (japan)
                                                    {
                                                        btl_msg_log_set2(app, "HP･EPが1になった･･", KEY_DIR_18);
                                                    }
                                                    else
                                                    {
                                                        btl_msg_log_set2(app, "HP & EP reduced to 1...", KEY_DIR_18);
                                                    }
                                                }
                                                // The mirror is written after all_stat_set, so the
                                                // scr_hensu copies match the HP and EP left at the
                                                // end.
                                                all_stat_set(app, idx, skill_data_tbl[app.skillIdxSta][11], skill_data_tbl[app.skillIdxSta][KEY_DIR_0]);
                                                if (idx < shared_data.btl_ply_max)
                                                {
                                                    app.scr_hensu[394 + app.scr_hensu[269 + idx]] = (short)app.btl_chr_hp[idx];
                                                    app.scr_hensu[410 + app.scr_hensu[269 + idx]] = (short)app.btl_chr_sp[idx];
                                                }
                                                
                                            }
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][8] == 144)
                                        {
                                            //お嬢限定処理
                                            if (idx < shared_data.btl_ply_max || app.btl_esc_flg)
                                            {
                                                app.attack_hit_flg = true;
                                                // (v + 1) & 1 flips the facing between 0 and 1. The
                                                // model is rotated 180 degrees to match, and
                                                // btl_chr_flg bit 15 records the turn.
                                                app.btl_chr_vector[idx] = (sbyte)((app.btl_chr_vector[idx] + 1) & 1);
                                                if (idx < shared_data.btl_ply_max)
                                                {
                                                    // Party models are addressed by their entry in
                                                    // scr_hensu[269 + idx], and enemy models by 8 plus
                                                    // the enemy index.
                                                    M_postRotate2(0 + app.scr_hensu[269 + idx], 0, 180, 0);
                                                }
                                                else
                                                {
                                                    M_postRotate2(8 + idx - shared_data.btl_ply_max, 0, 180, 0);
                                                }
                                                app.btl_chr_flg[idx] |= (1 << 15);
                                                // break leaves the two-pass loop at once. The column
                                                // 9 pass, the per-pass MISS and animation checks and
                                                // the end-of-pass change to dam_eff_type are all
                                                // skipped, and the method carries on with the steal
                                                // and damage steps.
                                                break;
                                            }
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 95)
                                        {
                                            msg_set_flg = true;
                                            state_flg = skill_data_tbl[app.skillIdxSta][11];
                                            // Draw 0 to 89. Values below KEY_DIR_18 apply status
                                            // 9, below 60 apply status 11, and the rest apply
                                            // KEY_DIR_1.
                                            sataus_flg_add = srnd(app) % 90;
                                            //ステータス降下 or ステータス追加
                                            if (sataus_flg_add < KEY_DIR_18)
                                            {
                                                kyoutuu_stat_set(app, idx, 9, 0, state_flg, eff_type, 0);
                                            }
                                            else if (sataus_flg_add < 60)
                                            {
                                                kyoutuu_stat_set(app, idx, 11, 0, state_flg, eff_type, 0);
                                            }
                                            else if (sataus_flg_add < 90)
                                            {
                                                // A non-negative draw always lands in one of the
                                                // three bands, so one of the three statuses is
                                                // applied.
                                                kyoutuu_stat_set(app, idx, KEY_DIR_1, 0, state_flg, eff_type, 0);
                                            }
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 4)
                                        {//フィジカルアタック
                                            state_flg = skill_data_tbl[app.skillIdxSta][11];
                                            // A negative amount with a final argument of 1 lowers
                                            // the stat. eff_type then rises by 8 so the next
                                            // number on this target follows this one. Codes 5, 6
                                            // and 7 follow the same pattern.
                                            kyoutuu_stat_set(app, idx, 4, state_flg * -1, 0, eff_type, 1);
                                            eff_type += 8;
                                            if (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 99)
                                            {//空を射抜く皇矢_２戦目はこちら
                                                // With column KEY_DIR_1 of 99, a KEY_DIR_1 status
                                                // using column KEY_DIR_0 is added at the advanced
                                                // offset, so its number follows the stat drop.
                                                kyoutuu_stat_set(app, idx, KEY_DIR_1, 0, skill_data_tbl[app.skillIdxSta][KEY_DIR_0], eff_type, 0);
                                            }
                                            // Codes 4 to 7 set the hit flag themselves and arm no
                                            // MISS, so no MISS is shown for them.
                                            app.attack_hit_flg = true;
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 5)
                                        {//ガードダウン
                                            // Column 11 is negated first, so column 11 of 2 passes
                                            // -2 as the change.
                                            state_flg = skill_data_tbl[app.skillIdxSta][11] * -1;
                                            kyoutuu_stat_set(app, idx, 5, state_flg, 0, eff_type, 1);
                                            eff_type += 8;
                                            app.attack_hit_flg = true;
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 6)
                                        {
                                            state_flg = skill_data_tbl[app.skillIdxSta][11] * -1;
                                            if (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 99)
                                            {//空を射抜く皇矢_２戦目はこちら
                                                state_flg = skill_data_tbl[app.skillIdxSta][KEY_DIR_0] * -1;
                                            }
                                            kyoutuu_stat_set(app, idx, 6, state_flg, 0, eff_type, 1);
                                            eff_type += 8;
                                            app.attack_hit_flg = true;
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 7)
                                        {
                                            state_flg = skill_data_tbl[app.skillIdxSta][11] * -1;
                                            if (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 99)
                                            {//空を射抜く皇矢_２戦目はこちら
                                                state_flg = skill_data_tbl[app.skillIdxSta][KEY_DIR_0] * -1;
                                            }
                                            kyoutuu_stat_set(app, idx, 7, state_flg, 0, eff_type, 1);
                                            eff_type += 8;
                                            app.attack_hit_flg = true;
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == KEY_DIR_13)
                                        {//力を失わせる
                                            // Moves column 7 percent of the target's stat to the
                                            // actor. Column 11 of 0 moves str; 1 moves both mnd
                                            // and mdef. For example, str 200 at 25 moves 50.
                                            // Nothing marks a hit here, so no MISS and no
                                            // animation follow.
                                            if (skill_data_tbl[app.skillIdxSta][11] == 0)
                                            {
                                                // Integer arithmetic truncates the share: str 199 at
                                                // 25 gives 4975 / 100 = 49.
                                                state_flg = app.btl_chr_str[idx] * skill_data_tbl[app.skillIdxSta][7] / 100;
                                                app.btl_chr_str[idx] -= (short)state_flg;
                                                // The actor's gain goes to the slot at the head of
                                                // the queue.
                                                app.btl_chr_str[(int)shared_data.btl_act_que_tbl[0]] += (short)state_flg;
                                            }
                                            else if (skill_data_tbl[app.skillIdxSta][11] == 1)
                                            {
                                                // mnd and mdef each move by the same column 7
                                                // percent, worked out separately from the target's
                                                // own values.
                                                state_flg = app.btl_chr_mnd[idx] * skill_data_tbl[app.skillIdxSta][7] / 100;
                                                app.btl_chr_mnd[idx] -= (short)state_flg;
                                                app.btl_chr_mnd[(int)shared_data.btl_act_que_tbl[0]] += (short)state_flg;
                                                state_flg = app.btl_chr_mdef[idx] * skill_data_tbl[app.skillIdxSta][7] / 100;
                                                app.btl_chr_mdef[idx] -= (short)state_flg;
                                                app.btl_chr_mdef[(int)shared_data.btl_act_que_tbl[0]] += (short)state_flg;
                                            }
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 78)
                                        {//足止め
                                            app.attack_hit_flg = true;
                                            // Stun amount = btl_act_stn_time × living characters /
                                            // 2, and its negative is also the floor for the time
                                            // count. Example: stn_time 100, 6 characters with 2
                                            // dead gives 200, so a count of -180 would fall to
                                            // -380 and is clamped to -200. Counts already below
                                            // the floor are left alone.
                                            state_flg = (app.btl_act_stn_time * (app.btl_chr_max - app.btl_chr_death) >> 1);
                                            // The floor is the full stun amount negated, so
                                            // halving state_flg for enemies below does not move
                                            // it.
                                            sataus_flg_add = (app.btl_act_stn_time * (app.btl_chr_max - app.btl_chr_death) >> 1) * -1;
                                            // A count already below the floor skips the
                                            // subtraction but still reaches the queue re-sort.
                                            if (app.btl_act_que_time_cnt[idx] >= sataus_flg_add)
                                            {
                                                if (idx >= shared_data.btl_ply_max && !app.btl_esc_flg)
                                                {
                                                    // Enemy targets take half the push while btl_esc_flg
                                                    // is clear.
                                                    state_flg >>= 1;
                                                }
                                                app.btl_act_que_time_cnt[idx] -= state_flg;
                                                if (app.btl_act_que_time_cnt[idx] < sataus_flg_add)
                                                {
                                                    app.btl_act_que_time_cnt[idx] = (short)sataus_flg_add;
                                                }
                                            }
                                            // The actor is already at the queue head, so only
                                            // another target needs its queue place re-sorted after
                                            // the time change.
                                            if (idx != shared_data.btl_act_que_tbl[0])
                                            {
                                                btl_que_chr_sort(app, idx);
                                            }
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 80)
                                        {//麻痺効果付与
                                            // para_all_down_set gets column 11, 100, dam_late and
                                            // 0. The hit is marked whatever the call does.
                                            para_all_down_set(app, idx, skill_data_tbl[app.skillIdxSta][11], 100, dam_late, 0);
                                            app.attack_hit_flg = true;
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == KEY_DIR_14)
                                        {
                                            // Unlike random outcome 4, this shrink is gated by
                                            // btl_esc_flg for enemies. No MISS is armed, so a
                                            // gated enemy shows nothing.
                                            if (app.btl_esc_flg || idx < shared_data.btl_ply_max)
                                            {
                                                if ((app.btl_chr_flg2[idx] & (1 << 25)) == 0)
                                                {
                                                    btl_chr_scale_req_set(app, idx, KEY_DIR_18, KEY_DIR_18, 0);
                                                    if (japan)
                                                    {
                                                        btl_msg_log_set(app, "体が小さくなってしまった･･･", string.Empty, KEY_DIR_18);
                                                    }
                                                    else
                                                    {
                                                        btl_msg_log_set(app, "Shrunk down!", string.Empty, KEY_DIR_18);
                                                    }
                                                    stat_counter_set(app, idx, KEY_DIR_15, 3, 8);
                                                }
                                                btl_chr_flg_set2(app, idx, (1 << 25));
                                                app.attack_hit_flg = true;
                                            }
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 111)
                                        {//、対象の「力・魔力」「速」「防」「術」のいずれかをランダムに1段階減少し［とおりゃんせ］を参照 攻撃と付与の際の命中率が50％になる
                                            sataus_flg_add = srnd(app) % 100;
                                            state_flg = -50;
                                            // The hit-rate penalty is -50, or -25 against enemies
                                            // while btl_esc_flg is clear. The draw picks one of
                                            // four stats (4 to 7) to lower by column 11, each with
                                            // its own counter.
                                            if (!app.btl_esc_flg && idx >= shared_data.btl_ply_max)
                                            {
                                                state_flg = -25;
                                            }
                                            // The bands are below KEY_DIR_13, below
                                            // KEY_DIR_ANA_ALL, below 75 and below 100. Each passes
                                            // its stat index (4 to 7), 5, 8 and its own counter,
                                            // KEY_DIR_3 to KEY_DIR_6.
                                            if (sataus_flg_add < KEY_DIR_13)
                                            { 
                                                para_chg_dat_set(app, idx, skill_data_tbl[app.skillIdxSta][11] * -1, eff_type, 4, 5, 8, KEY_DIR_3, state_flg, 1);
                                            }
                                            else if (sataus_flg_add < KEY_DIR_ANA_ALL)
                                            {
                                                para_chg_dat_set(app, idx, skill_data_tbl[app.skillIdxSta][11] * -1, eff_type, 5, 5, 8, KEY_DIR_4, state_flg, 1);
                                            }
                                            else if (sataus_flg_add < 75)
                                            {
                                                para_chg_dat_set(app, idx, skill_data_tbl[app.skillIdxSta][11] * -1, eff_type, 6, 5, 8, KEY_DIR_5, state_flg, 1);
                                            }
                                            else if (sataus_flg_add < 100)
                                            {
                                                para_chg_dat_set(app, idx, skill_data_tbl[app.skillIdxSta][11] * -1, eff_type, 7, 5, 8, KEY_DIR_6, state_flg, 1);
                                            }
                                            // The hit is marked after whichever lowering ran, with
                                            // no MISS armed.
                                            app.attack_hit_flg = true;
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 102)
                                        {//知るものの論理//HPとEPを現在量1にする。
                                            // The MISS is armed before the gate, as in code 195.
                                            msg_set_flg = true;
                                            if (app.btl_esc_flg || idx < shared_data.btl_ply_max)
                                            {
                                                app.attack_hit_flg = true;
                                                app.btl_chr_hp[idx] = 1;
                                                app.btl_chr_hp_write[idx] = app.btl_chr_hp[idx];
                                                app.btl_chr_sp[idx] = 1;
                                                app.btl_chr_sp_write[idx] = app.btl_chr_sp[idx];
                                                if (idx < shared_data.btl_ply_max)
                                                {
                                                    app.scr_hensu[394 + app.scr_hensu[269 + idx]] = (short)app.btl_chr_hp[idx];
                                                    app.scr_hensu[410 + app.scr_hensu[269 + idx]] = (short)app.btl_chr_sp[idx];
                                                }
                                            }
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == KEY_DIR_29)
                                        {//ステータスアップ解除
                                            // btl_pha KEY_DIR_21 survives the final MISS section,
                                            // but the column 9 pass resets btl_pha at its start.
                                            app.btl_pha = KEY_DIR_21;
                                            // Column 7 of 0 only clears ups on a living target.
                                            // Each raised bit is cleared together with its bonus
                                            // and counter: str 8, agl 10, def 9, mnd 11. The mdef
                                            // bonus is zeroed only when positive, so an mdef
                                            // penalty stays.
                                            if (skill_data_tbl[app.skillIdxSta][7] == 0 && app.btl_chr_hp[idx] > 0)
                                            {
                                                if ((app.btl_chr_stat[idx] & (1 << 1)) != 0)
                                                {//攻撃UP
                                                    app.btl_chr_add_str[idx] = 0;
                                                    btl_stat_flg_set(app, idx, (1 << 1), 1);
                                                    // Each cleared raise also passes 0 and 0 to
                                                    // stat_counter_set for its matching counter.
                                                    stat_counter_set(app, idx, 8, 0, 0);
                                                }
                                                if ((app.btl_chr_stat[idx] & (1 << 0)) != 0)
                                                {//速アップ
                                                    app.btl_chr_add_agl[idx] = 0;
                                                    btl_stat_flg_set(app, idx, (1 << 0), 1);
                                                    stat_counter_set(app, idx, 10, 0, 0);
                                                }
                                                if ((app.btl_chr_stat[idx] & (1 << 2)) != 0)
                                                {//防御アップ
                                                    app.btl_chr_add_def[idx] = 0;
                                                    btl_stat_flg_set(app, idx, (1 << 2), 1);
                                                    stat_counter_set(app, idx, 9, 0, 0);
                                                }
                                                if ((app.btl_chr_stat[idx] & (1 << 3)) != 0)
                                                {//術アップ
                                                    app.btl_chr_add_mnd[idx] = 0;
                                                    btl_stat_flg_set(app, idx, (1 << 3), 1);
                                                    stat_counter_set(app, idx, 11, 0, 0);
                                                }
                                                if (app.btl_chr_add_mdef[idx] > 0)
                                                {//精神アップ
                                                    app.btl_chr_add_mdef[idx] = 0;
                                                }
                                                app.attack_hit_flg = true;
                                            }
                                            else if (skill_data_tbl[app.skillIdxSta][7] == 2)
                                            {
                                                app.attack_hit_flg = true;
                                                // inferno_flg makes this run once until something
                                                // clears the flag. On a party target, one random
                                                // slot drops to 1 HP and every other living member
                                                // whose EP is above 1 drops to 1 EP. Dead slots are
                                                // skipped. An enemy target gets a MISS.
                                                if (!app.inferno_flg)
                                                {
                                                    app.inferno_flg = true;
                                                    if (idx < shared_data.btl_ply_max)
                                                    {
                                                        // A random party slot from 0 to btl_ply_max - 1 when
                                                        // srnd is non-negative. If that slot is dead, nobody
                                                        // drops to 1 HP this time, but the living members
                                                        // still lose their EP.
                                                        state_flg = srnd(app) % shared_data.btl_ply_max;
                                                        for (j = 0; j < shared_data.btl_ply_max; j++)
                                                        {
                                                            if (app.btl_chr_hp[j] > 0)
                                                            {
                                                                if (j != state_flg)
                                                                {
                                                                    if (app.btl_chr_sp[j] > 1)
                                                                    {
                                                                        app.btl_chr_sp[j] = 1;
                                                                        app.btl_chr_sp_write[j] = 1;
                                                                        if (j < shared_data.btl_ply_max)
                                                                            app.scr_hensu[410 + app.scr_hensu[269 + j]] = (short)app.btl_chr_sp[j];
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    app.btl_chr_hp[j] = 1;
                                                                    app.btl_chr_hp_write[j] = 1;
                                                                    if (j < shared_data.btl_ply_max)
                                                                        app.scr_hensu[394 + app.scr_hensu[269 + j]] = (short)app.btl_chr_hp[j];
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Enemy target: a zero number is shown and the
                                                        // offset advances. The hit flag stays set, so no
                                                        // MISS follows.
                                                        dam_draw_req(app, idx, 0, 0, 14, dam_late + eff_type);
                                                        eff_type += 8;
                                                    }
                                                }
                                            }
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == KEY_DIR_25)
                                        {
                                            // This clears btl_chr_flg bit 24 on the actor, not on
                                            // the target.
                                            app.btl_chr_flg[(int)shared_data.btl_act_que_tbl[0]] &= ~(1 << 24);
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == KEY_DIR_30)
                                        {
                                            // Party targets always qualify. Enemies only qualify
                                            // while both jyogai_flg and btl_esc_flg are set.
                                            if (idx < shared_data.btl_ply_max || (app.jyogai_flg && app.btl_esc_flg))
                                            {
                                                // jyogai_flg takes priority over the position change
                                                // below.
                                                if (app.jyogai_flg)
                                                {
                                                    jyogai_set(app, idx);
                                                    // jyogai_set ends the method at once, with no MISS
                                                    // check and no Attack_Target.
                                                    return 0;
                                                }
                                                // Column 11 of 0 sets btl_chr_pos to 1 and 1 sets it
                                                // to 0. Enemies that do not qualify only show a MISS
                                                // when column 11 is -1.
                                                if (skill_data_tbl[app.skillIdxSta][11] == 0)
                                                {
                                                    // The position is written to
                                                    // shared_data.btl_chr_pos. No hit flag is set, so
                                                    // neither a MISS nor the hurt animation follows.
                                                    shared_data.btl_chr_pos[idx] = 1;
                                                }
                                                else if (skill_data_tbl[app.skillIdxSta][11] == 1)
                                                {
                                                    shared_data.btl_chr_pos[idx] = 0;
                                                }
                                            }
                                            else if (skill_data_tbl[app.skillIdxSta][11] == -1)
                                            {
                                                msg_set_flg = true;
                                            }
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 85)
                                        {
                                            // Writes column 11 into the enemy's btl_mst_zoku
                                            // entry, which the instant-defeat code KEY_DIR_9
                                            // compares against. A party target gets a MISS.
                                            if (idx >= shared_data.btl_ply_max)
                                            {
                                                app.attack_hit_flg = true;
                                                // Cast to sbyte, so column 11 must lie in -128 to
                                                // 127 to be stored unchanged.
                                                app.btl_mst_zoku[idx - shared_data.btl_ply_max] = (sbyte)skill_data_tbl[app.skillIdxSta][11];
                                                dam_eff_type = 0;
                                            }
                                            else
                                            {
                                                msg_set_flg = true;
                                            }
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 159)
                                        {
                                            app.attack_hit_flg = true;
                                            // Same clearing as the KEY_DIR_29 branch, but with no
                                            // HP or column 7 condition, and with a log message.
                                            if ((app.btl_chr_stat[idx] & (1 << 1)) != 0)
                                            {//攻撃UP
                                                app.btl_chr_add_str[idx] = 0;
                                                btl_stat_flg_set(app, idx, (1 << 1), 1);
                                                stat_counter_set(app, idx, 8, 0, 0);
                                            }
                                            if ((app.btl_chr_stat[idx] & (1 << 0)) != 0)
                                            {//速アップ
                                                app.btl_chr_add_agl[idx] = 0;
                                                btl_stat_flg_set(app, idx, (1 << 0), 1);
                                                stat_counter_set(app, idx, 10, 0, 0);
                                            }
                                            if ((app.btl_chr_stat[idx] & (1 << 2)) != 0)
                                            {//防御アップ
                                                app.btl_chr_add_def[idx] = 0;
                                                btl_stat_flg_set(app, idx, (1 << 2), 1);
                                                stat_counter_set(app, idx, 9, 0, 0);
                                            }
                                            if ((app.btl_chr_stat[idx] & (1 << 3)) != 0)
                                            {//術アップ
                                                app.btl_chr_add_mnd[idx] = 0;
                                                btl_stat_flg_set(app, idx, (1 << 3), 1);
                                                stat_counter_set(app, idx, 11, 0, 0);
                                            }
                                            if (app.btl_chr_add_mdef[idx] > 0)
                                            {//精神アップ
                                                app.btl_chr_add_mdef[idx] = 0;
                                            }
                                            if (japan)
                                            {
                                                btl_msg_log_set(app, "ステータスUP効果が解除された！", string.Empty, KEY_DIR_18);
                                            }
                                            else
                                            {
                                                btl_msg_log_set(app, "Status up effects nullified!", string.Empty, KEY_DIR_18);
                                            }
                                            dam_eff_type = 0;
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == 200)
                                        {
                                            // Unlike codes 195 and 102, this has no btl_esc_flg
                                            // gate, so it also lands on enemy targets.
                                            app.attack_hit_flg = true;
                                            app.btl_chr_sp[idx] = 0;
                                            app.btl_chr_sp_write[idx] = app.btl_chr_sp[idx];
                                            if (idx < shared_data.btl_ply_max)
                                                app.scr_hensu[410 + app.scr_hensu[269 + idx]] = (short)app.btl_chr_sp[idx];
                                            if (japan)
                                            {
                                                btl_msg_log_set(app, "EPが0になった", string.Empty, KEY_DIR_18);
                                            }
                                            else
                                            {
                                                btl_msg_log_set(app, "EP reduced to 0.", string.Empty, KEY_DIR_18);
                                            }
                                            dam_eff_type = 0;
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][i] == KEY_DIR_9)
                                        {
                                            msg_set_flg = true;
                                            // Column KEY_DIR_1 chooses the targets. 99 limits it
                                            // to enemies whose btl_mst_zoku equals column
                                            // KEY_DIR_0; 98 to enemies whose value is 1 or 2; 97
                                            // allows any target. The chance is column 11 percent.
                                            if ((skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 99 && idx >= shared_data.btl_ply_max && app.btl_mst_zoku[idx - shared_data.btl_ply_max] == skill_data_tbl[app.skillIdxSta][KEY_DIR_0]) ||
                                                (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 98 && idx >= shared_data.btl_ply_max && (app.btl_mst_zoku[idx - shared_data.btl_ply_max] == 1 || app.btl_mst_zoku[idx - shared_data.btl_ply_max] == 2)) ||
                                                skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 97)
                                            {
                                                state_flg = skill_data_tbl[app.skillIdxSta][11];
                                                if (app.btl_esc_flg || idx < shared_data.btl_ply_max)
                                                {
                                                    // The idx test means a party target is never
                                                    // defeated here, even though the outer check lets it
                                                    // through. It ends in a MISS instead.
                                                    if (srnd(app) % 100 < state_flg && idx >= shared_data.btl_ply_max)
                                                    {
                                                        dam_eff_type = 1;
                                                        app.attack_hit_flg = true;
                                                        app.btlaniTime = 0;
                                                        app.dam_ani_time = 0;
                                                        // btlaniTime and dam_ani_time are zeroed before
                                                        // btl_death_set, so no hurt timing follows the
                                                        // defeat.
                                                        btl_death_set(app, idx, 0);
                                                        app.btl_pha = KEY_DIR_20;
                                                        btl_msg_log_clear(app);
                                                        // A defeat returns 1 at once, skipping the rest of
                                                        // both passes and Attack_Target.
                                                        return dam_eff_type;
                                                    }
                                                }
                                            }
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][8] == 14)
                                        {
                                            // Code 14 is tested on column 8, not column i. break
                                            // then leaves the loop, so the end-of-pass step does
                                            // not turn this 0 into 1, the column 9 pass does not
                                            // run and no animation plays.
                                            kyoutuu_stat_set(app, idx, 14, 0, skill_data_tbl[app.skillIdxSta][11], eff_type, 1);
                                            app.attack_hit_flg = true;
                                            dam_eff_type = 0;
                                            break;
                                        }
                                        // Codes -1 and 74 never show this MISS; code 74 is handled
                                        // by skill_steal_set after the passes. Setting eff_type to
                                        // 8 restarts the offset after the MISS.
                                        if (msg_set_flg && app.attack_hit_flg == false && skill_data_tbl[app.skillIdxSta][i] != -1 && skill_data_tbl[app.skillIdxSta][i] != 74)
                                        {//MISS表記
                                            app.btl_pha = KEY_DIR_20;
                                            dam_draw_req(app, idx, 0, 0, 14, dam_late + eff_type);
                                            eff_type = 8;
                                        }
                                        // The hurt animation and voice only play for column 2 of 8
                                        // when the slot landed. A status-up result (2) or
                                        // nodmg_flg suppresses them.
                                        if (app.attack_hit_flg && skill_data_tbl[app.skillIdxSta][2] == 8 && skill_data_tbl[app.skillIdxSta][i] != -1 && dam_eff_type != 2 && !nodmg_flg)
                                        {
                                            if (idx < shared_data.btl_ply_max)
                                            {
                                                // Party models whose cobj_ani_type entry is 6 play
                                                // animation 7, and others play animation 4. Both use
                                                // 0.05 and 1 as the last arguments.
                                                if (cobj_ani_type[0 + app.scr_hensu[269 + idx]] == 6)
                                                {
                                                    btl_animation_req(app.scr_hensu[269 + idx], 7, 0.05f, 1);
                                                }
                                                else
                                                {
                                                    btl_animation_req(app.scr_hensu[269 + idx], 4, 0.05f, 1);
                                                }
                                                voice_chr = app.scr_hensu[269 + idx];
                                                // voice_chr 3 uses voice set 6 while
                                                // party_col_chg_chk(app, 1) is true.
                                                if (voice_chr == 3 && party_col_chg_chk(app, 1))
                                                {
                                                    voice_chr = 6;
                                                }
                                                // One of three consecutive clips, chosen by srnd %
                                                // 3.
                                                voice_req(btl_voi_start_tbl[5, voice_chr * 2] + app.btl_voi_road_idx + srnd(app) % 3);
                                            }
                                            else
                                            {
                                                // Enemy models play animation 6, addressed by the
                                                // enemy index idx - btl_ply_max.
                                                btl_emy_animation_req(idx - shared_data.btl_ply_max, 6, 0.05f, 1);
                                                // The boss voice only plays while btl_voi_boss_idx
                                                // is not -1.
                                                if (app.btl_voi_boss_idx != -1)
                                                {
                                                    // btl_voi_boss_no of -1 lets any enemy use the boss
                                                    // voice; otherwise only the enemy with that number
                                                    // does.
                                                    if (app.btl_voi_boss_no == -1 || app.btl_emy_no[idx - shared_data.btl_ply_max] == app.btl_voi_boss_no)
                                                    {
                                                        // One of three consecutive boss clips from
                                                        // btl_boss_voi_start_tbl row 2, chosen by srnd % 3.
                                                        voice_req(btl_boss_voi_start_tbl[2, (int)app.btl_voi_boss_idx] + srnd(app) % 3);
                                                    }
                                                }
                                            }
                                        }
                                        // Closes each effect slot. Any other value set inside the
                                        // pass, including 0, becomes 1 here. Only 2, or a pass
                                        // that set nodmg_flg, keeps its value. So an earlier 0
                                        // does not survive to the return.
                                        msg_set_flg = false;
                                        if (!nodmg_flg && dam_eff_type != 2)
                                        {
                                            dam_eff_type = 1;
                                        }
                                    }
                                }
                                else
                                {//スキルダメージ
                                    // Effect 74 shows no MISS here because the steal still runs
                                    // after this block.
                                    if (skill_data_tbl[app.skillIdxSta][8] != 74)
                                    {
                                        // Shows a zero with display type 10, as in the shared MISS
                                        // section.
                                        dam_draw_req(app, idx, 0, 0, 10, dam_late + eff_type);
                                    }
                                    app.btl_pha = KEY_DIR_20;
                                    // The offset restarts at 8, so later numbers on this target
                                    // follow the MISS.
                                    eff_type = 8;
                                }
                            }
                            else
                            {
                                // Skills aimed at the actor's own side, or with column 2 of 1,
                                // skip the two-pass loop and only look at column 8.
                                app.btl_pha = KEY_DIR_20;
                                if (skill_data_tbl[app.skillIdxSta][8] == 78)
                                {//足止め
                                    // Same stun calculation, floor and re-sort as the in-loop code
                                    // 78 branch; change both together.
                                    state_flg = (app.btl_act_stn_time * (app.btl_chr_max - app.btl_chr_death) >> 1);
                                    sataus_flg_add = (app.btl_act_stn_time * (app.btl_chr_max - app.btl_chr_death) >> 1) * -1;
                                    if (app.btl_act_que_time_cnt[idx] >= sataus_flg_add)
                                    {
                                        if (idx >= shared_data.btl_ply_max && !app.btl_esc_flg)
                                        {
                                            state_flg >>= 1;
                                        }
                                        app.btl_act_que_time_cnt[idx] -= state_flg;
                                        if (app.btl_act_que_time_cnt[idx] < sataus_flg_add)
                                        {
                                            app.btl_act_que_time_cnt[idx] = (short)sataus_flg_add;
                                        }
                                    }
                                    if (idx != shared_data.btl_act_que_tbl[0])
                                    {
                                        btl_que_chr_sort(app, idx);
                                    }
                                }
                                else if (skill_data_tbl[app.skillIdxSta][8] == 7)
                                {
                                    // Own-side code 7 takes its amount from column KEY_DIR_0. The
                                    // opposing loop's code 7 uses column 11 unless column
                                    // KEY_DIR_1 is 99.
                                    kyoutuu_stat_set(app, idx, 7, skill_data_tbl[app.skillIdxSta][KEY_DIR_0] * -1, 0, eff_type, 1);
                                    eff_type += 8;
                                    app.attack_hit_flg = true;
                                }
                                else if (skill_data_tbl[app.skillIdxSta][8] == 4 || app.skillIdxSta == 149)
                                {
                                    // Skill 149 lands only on a roll below column KEY_DIR_1
                                    // percent. Every other code-4 skill always lands. The offset
                                    // rises by 8 either way.
                                    if (app.skillIdxSta != 149 || srnd(app) % 100 < skill_data_tbl[app.skillIdxSta][KEY_DIR_1])
                                    {
                                        kyoutuu_stat_set(app, idx, 4, skill_data_tbl[app.skillIdxSta][KEY_DIR_0] * -1, 0, eff_type, 1);
                                    }
                                    else
                                    {
                                        // The failed roll shows a zero number at 7 + dam_late
                                        // rather than at eff_type.
                                        dam_draw_req(app, idx, 0, 0, 14, 7 + dam_late);
                                    }
                                    eff_type += 8;
                                    app.attack_hit_flg = true;
                                }
                                else if (skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_9)
                                {
                                    // The chance is column KEY_DIR_0 percent. Unlike the in-loop
                                    // defeat, this sets btl_pha 5, does not return, and continues
                                    // to the damage step. It applies to any enemy while
                                    // btl_esc_flg is set and to any party member.
                                    state_flg = skill_data_tbl[app.skillIdxSta][KEY_DIR_0];
                                    if (app.btl_esc_flg || idx < shared_data.btl_ply_max)
                                    {
                                        // The same percent roll as elsewhere: a column KEY_DIR_0
                                        // of 40 lands on draws 0 to 39.
                                        if (srnd(app) % 100 < state_flg)
                                        {
                                            dam_eff_type = 1;
                                            app.attack_hit_flg = true;
                                            app.btlaniTime = 0;
                                            app.dam_ani_time = 0;
                                            btl_death_set(app, idx, 0);
                                            app.btl_pha = 5;//演出終了
                                            btl_msg_log_clear(app);
                                        }
                                        else
                                        {
                                            dam_draw_req(app, idx, 0, 0, 14, 7 + dam_late);
                                        }
                                    }
                                    else
                                    {
                                        dam_draw_req(app, idx, 0, 0, 14, 7 + dam_late);
                                    }
                                }
                            }
                            // The steal comes after the effects and before damage, whichever
                            // branch ran.
                            if (skill_data_tbl[app.skillIdxSta][8] == 74)
                            {
                                // skill_steal_set runs for column 8 of 74 on both the opposing and
                                // own-side paths. It also runs when btl_chr_def of -1 or bit 30
                                // blocked the effects.
                                skill_steal_set(app, idx);
                            }
                            // From here on, damage and follow-up effects use the saved target
                            // slot.
                            idx = work_idx;
                            // Cleared after the effects. The values that random outcomes 6, 20 and
                            // 23 left here are overwritten after they were added to dam_keep_tbl,
                            // and column 2 of 8 skills leave it at 0.
                            app.btl_damage_point = 0;
                            if (skill_data_tbl[app.skillIdxSta][2] <= 7)
                            {
                                // Forced true before the damage call. If it is false once the
                                // damage is worked out, the damage is zeroed.
                                app.attack_hit_flg = true;
                                if (skill_data_tbl[app.skillIdxSta][3] != KEY_DIR_1 && skill_data_tbl[app.skillIdxSta][3] != KEY_DIR_3 && skill_data_tbl[app.skillIdxSta][3] != 11 && skill_data_tbl[app.skillIdxSta][3] != 6 && skill_data_tbl[app.skillIdxSta][2] != 1)
                                {
                                    // Column 2 of 3, or column 8 of 57, uses damage mode 0 and
                                    // then scales it by column 7 percent. Column 8 codes
                                    // KEY_DIR_26 and 136 are excluded and go through mode 1
                                    // unscaled.
                                    if ((skill_data_tbl[app.skillIdxSta][2] == 3 || skill_data_tbl[app.skillIdxSta][8] == 57)
                                        && skill_data_tbl[app.skillIdxSta][8] != KEY_DIR_26 && skill_data_tbl[app.skillIdxSta][8] != 136)
                                    {
                                        // Mode 0 of btl_damage_get, from the actor at the head of
                                        // the queue to this target.
                                        app.btl_damage_point = btl_damage_get(app, shared_data.btl_act_que_tbl[0], idx, 0);
                                        // Results of 0 or 1 skip the percentage step, so a 1-point
                                        // hit stays 1 and a zero stays zero.
                                        if (app.btl_damage_point > 1)
                                        {
                                            // state_flg is the percentage applied to the raw
                                            // damage: column 7 of 120 turns 500 into 600.
                                            state_flg = skill_data_tbl[app.skillIdxSta][7];
                                            // Code 112 swaps in column KEY_DIR_1 as the percentage
                                            // on a roll below column 11.
                                            if (skill_data_tbl[app.skillIdxSta][8] == 112)
                                            {
                                                // Column 11 is the chance, so column 11 of 25 swaps
                                                // in the other percentage on draws 0 to 24.
                                                if (srnd(app) % 100 < skill_data_tbl[app.skillIdxSta][11])
                                                {
                                                    state_flg = skill_data_tbl[app.skillIdxSta][KEY_DIR_1];
                                                }
                                            }
                                            else if (skill_data_tbl[app.skillIdxSta][8] == 223)
                                            {
                                                // The percentage scales with the actor's share of
                                                // max HP. Column 7 of 150 at 300 of 600 HP gives 75.
                                                state_flg = state_flg * app.btl_chr_hp_write[(int)shared_data.btl_act_que_tbl[0]] / app.btl_chr_hp_max[(int)shared_data.btl_act_que_tbl[0]];
                                            }
                                            else if (skill_data_tbl[app.skillIdxSta][8] == 221)
                                            {
                                                if (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 0)
                                                {
                                                    // When column KEY_DIR_1 is 0, the raw damage is
                                                    // replaced with (counter + 1) × column 11. The
                                                    // counter is read from scr_hensu[738 + party slot].
                                                    // The percentage step below still applies. For
                                                    // example, counter 2 and column 11 of 100 give 300,
                                                    // and column 7 of 50 then gives 150.
                                                    app.btl_damage_point = (app.scr_hensu[738 + app.scr_hensu[269 + shared_data.btl_act_que_tbl[0]]] + 1) * skill_data_tbl[app.skillIdxSta][11];
                                                }
                                                else if (((app.scr_hensu[738 + app.scr_hensu[269 + shared_data.btl_act_que_tbl[0]]] + 1) & 1) != 0)
                                                {
                                                    // With a non-zero column KEY_DIR_1, an odd (counter
                                                    // + 1) doubles the column 7 percentage. For example,
                                                    // 120 becomes 240.
                                                    state_flg <<= 1;
                                                }
                                            }
                                            else if (skill_data_tbl[app.skillIdxSta][8] == 185 && (app.btl_chr_flg2[idx] & 4) != 0)
                                            {
                                                // Code 185 uses column 11 as the percentage instead,
                                                // but only against a target with btl_chr_flg2 bit
                                                // value 4.
                                                state_flg = skill_data_tbl[app.skillIdxSta][11];
                                            }
                                            // The product is formed in long and divided by 100L
                                            // before it is cast back. A large damage times a
                                            // percentage above 100 could pass int.MaxValue before
                                            // the division; for example 20,000,000 × 150 is
                                            // 3,000,000,000.
                                            damage_temp = app.btl_damage_point;
                                            app.btl_damage_point = (int)(damage_temp * state_flg / 100L);
                                            // The scaled value passes through damage_counter_stop
                                            // with 0 before it is used. Raw results of 0 or 1 skip
                                            // this call.
                                            app.btl_damage_point = damage_counter_stop(app, app.btl_damage_point, 0);
                                        }
                                    }
                                    else
                                    {
                                        // Other skills use mode 1 of btl_damage_get, with no
                                        // percentage scaling.
                                        app.btl_damage_point = btl_damage_get(app, shared_data.btl_act_que_tbl[0], idx, 1);
                                    }
                                    if (!app.attack_hit_flg)
                                    {
                                        // A false flag here can only come from the calls made
                                        // since it was forced true.
                                        app.btl_damage_point = 0;
                                    }
                                    if (app.btl_damage_point >= 1)
                                    {
                                        dam_eff_type = 1;
                                        // On a landed hit with btl_com_dat 2, a target holding the
                                        // SYS_KEY_BUTTON_MOVE_END bits also gains bit 31 and a
                                        // KEY_DIR_3 counter.
                                        if (app.btl_com_dat == 2 && (app.btl_chr_flg2[idx] & SYS_KEY_BUTTON_MOVE_END) != 0)
                                        {
                                            app.btl_chr_flg2[idx] |= (1 << 31);
                                            stat_counter_set(app, idx, KEY_DIR_3, 3, 3);
                                        }
                                    }
                                    // btlaniTime becomes 8 for each damage skill aimed at the
                                    // opposing side, whether or not anything was dealt.
                                    app.btlaniTime = 8;
                                    if (skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_11)
                                    {//吸収
                                        drain_dam = 0;
                                        // Column 11 of 1 takes the hit as EP from the target and
                                        // gives the same amount of EP to the actor.
                                        if (skill_data_tbl[app.skillIdxSta][11] == 1)
                                        {
                                            app.attack_hit_flg = true;
                                            // The target loses EP equal to the damage, shown at
                                            // dam_late. btl_damage_point is replaced by the value
                                            // dam_draw_req returns.
                                            app.btl_damage_point = dam_draw_req(app, idx, app.btl_damage_point * -1, 1, 14, dam_late);
                                            // Negating the value returned for the target gives the
                                            // actor's gain, shown from KEY_DIR_22 + damage_wait.
                                            // The drain sound uses the same timing.
                                            app.btl_damage_point = dam_draw_req(app, shared_data.btl_act_que_tbl[0], app.btl_damage_point * -1, 1, KEY_DIR_8, KEY_DIR_22 + app.damage_wait);
                                            if (app.btl_damage_point != 0)
                                            {
                                                snd_req_set(app, KEY_DIR_10, KEY_DIR_22 + app.damage_wait);
                                            }
                                            // damage_wait grows by 14 per drain, so later drains
                                            // in the same action queue up behind this one.
                                            app.damage_wait += 14;
                                            // drain_dam_set is called with KEY_DIR_6 plus the
                                            // damage_wait that was just increased.
                                            drain_dam_set(app, KEY_DIR_6 + app.damage_wait, 0);
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][11] == 3 || skill_data_tbl[app.skillIdxSta][11] == 0)
                                        {
                                            app.attack_hit_flg = true;
                                            if (idx != shared_data.btl_act_que_tbl[0] || skill_data_tbl[app.skillIdxSta][11] == 0 || skill_data_tbl[app.skillIdxSta][11] == 3)
                                            {
                                                app.btl_damage_point = dam_draw_req_sub(app, idx, app.btl_damage_point, dam_late, 0);
                                                // drain_dam keeps the value returned for the target
                                                // before the actor's gain replaces btl_damage_point.
                                                drain_dam = app.btl_damage_point;
                                                // A negative return is a loss, so negating it gives
                                                // a gain. Column 11 of 3 turns an HP hit into EP for
                                                // the actor: -500 gives +50. Column 11 of 0 returns
                                                // HP divided by column KEY_DIR_0: -500 with 4 gives
                                                // +125.
                                                if (skill_data_tbl[app.skillIdxSta][11] == 3)
                                                {
                                                    dam_draw_req(app, shared_data.btl_act_que_tbl[0], app.btl_damage_point / 10 * -1, 1, KEY_DIR_8, KEY_DIR_27 + app.damage_wait);
                                                }
                                                else
                                                {
                                                    app.btl_damage_point = dam_draw_req(app, shared_data.btl_act_que_tbl[0], app.btl_damage_point / skill_data_tbl[app.skillIdxSta][KEY_DIR_0] * -1, 0, KEY_DIR_8, KEY_DIR_12 + app.damage_wait);
                                                }
                                                if (app.btl_damage_point != 0)
                                                {
                                                    // The sound always uses the KEY_DIR_27 timing, even
                                                    // though the column 0 HP gain is shown from
                                                    // KEY_DIR_12.
                                                    snd_req_set(app, KEY_DIR_10, KEY_DIR_27 + app.damage_wait);
                                                }
                                                app.damage_wait += 14;
                                                drain_dam_set(app, KEY_DIR_6 + app.damage_wait, 0);
                                            }
                                        }
                                        else
                                        {
                                            // Other column 11 values deal an ordinary HP hit with
                                            // no gain for the actor.
                                            app.btl_damage_point = dam_draw_req_sub(app, idx, app.btl_damage_point, dam_late, 0);
                                            drain_dam = app.btl_damage_point;
                                        }
                                        // Restores the amount dealt to the target, because the
                                        // actor's gain overwrote btl_damage_point.
                                        app.btl_damage_point = drain_dam;
                                        // Column 11 of 1 takes EP, so it adds nothing to the
                                        // queued HP damage or the overkill count.
                                        if (skill_data_tbl[app.skillIdxSta][11] != 1 && non_death_chk(app, idx) == 0)
                                        {
                                            app.dam_keep_tbl[idx] += app.btl_damage_point * -1;
                                            // An overkill is counted when the queued damage
                                            // reaches or passes current HP, so 300 queued against
                                            // 300 HP counts.
                                            if (app.btl_chr_hp[idx] <= app.dam_keep_tbl[idx])
                                            {
                                                app.over_kill_num[idx] += 1;
                                            }
                                        }
                                        if (app.btl_damage_point != 0)
                                        {
                                            //コンボ加算
                                            skl_combo_num_add(app, shared_data.btl_act_que_tbl[0]);
                                        }
                                    }
                                    else
                                    {
                                        // The half-damage flag is used for one hit and then
                                        // cleared here.
                                        if (app.half_dam_hit_flg)
                                        {
                                            app.btl_damage_point = dam_draw_req_sub(app, idx, app.btl_damage_point, dam_late, KEY_DIR_10);
                                        }
                                        else
                                        {
                                            app.btl_damage_point = dam_draw_req_sub(app, idx, app.btl_damage_point, dam_late, 0);
                                        }
                                        app.half_dam_hit_flg = false;
                                        // Queued damage and the overkill count only change when
                                        // non_death_chk returns 0.
                                        if (non_death_chk(app, idx) == 0)
                                        {
                                            app.dam_keep_tbl[idx] += app.btl_damage_point * -1;
                                            if (app.btl_chr_hp[idx] <= app.dam_keep_tbl[idx])
                                            {
                                                app.over_kill_num[idx] += 1;
                                            }
                                        }
                                        if (app.btl_damage_point != 0)
                                        {
                                            //コンボ加算
                                            skl_combo_num_add(app, shared_data.btl_act_que_tbl[0]);
                                        }
                                        // Cleared after a normal hit, so only drain skills leave
                                        // the dealt amount in btl_damage_point after this point.
                                        app.btl_damage_point = 0;
                                    }
                                    if (skill_data_tbl[app.skillIdxSta][8] != -1 && skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_11)
                                    {
                                        // Drain skills keep btl_pha KEY_DIR_21 and a shorter
                                        // animation of 6.
                                        app.btl_pha = KEY_DIR_21;
                                        app.btlaniTime = app.startbtlaniTime = 6;
                                    }
                                }
                                // ran_dam_flg forces the hit display even when nothing was dealt.
                                if (app.ran_dam_flg)
                                {
                                    dam_eff_type = 1;
                                }
                                // Column 9 follow-up effects need btl_chr_def other than -1. They
                                // run after the damage, so they see the HP that remains.
                                if (app.btl_chr_def[idx] != -1)
                                {
                                    if (skill_data_tbl[app.skillIdxSta][9] == 144)
                                    {
                                        // The turn-around chance is column 11 percent, or zero
                                        // against enemies while btl_esc_flg is clear. A failure
                                        // shows a MISS.
                                        state_flg = skill_data_tbl[app.skillIdxSta][11];
                                        if (idx >= shared_data.btl_ply_max && !app.btl_esc_flg)
                                        {
                                            state_flg = 0;
                                        }
                                        // The draw is compared with column 11, so column 11 of 40
                                        // turns the target on draws 0 to 39.
                                        if (srnd(app) % 100 < state_flg)
                                        {
                                            app.attack_hit_flg = true;
                                            app.btl_chr_vector[idx] = (sbyte)((app.btl_chr_vector[idx] + 1) & 1);
                                            if (idx < shared_data.btl_ply_max)
                                            {
                                                M_postRotate2(0 + app.scr_hensu[269 + idx], 0, 180, 0);
                                            }
                                            else
                                            {
                                                M_postRotate2(8 + idx - shared_data.btl_ply_max, 0, 180, 0);
                                            }
                                            app.btl_chr_flg[idx] |= (1 << 15);
                                        }
                                        else
                                        {
                                            dam_draw_req(app, idx, 0, 0, 14, 7 + dam_late);
                                        }
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][9] == 8)
                                    {
                                        // Column 9 of 8 applies status 8, with column KEY_DIR_0 as
                                        // the amount, at the current offset.
                                        kyoutuu_stat_set(app, idx, 8, 0, skill_data_tbl[app.skillIdxSta][KEY_DIR_0], eff_type, 1);
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][9] == 62)
                                    {
                                        kyoutuu_stat_set(app, idx, 9, 0, skill_data_tbl[app.skillIdxSta][KEY_DIR_0], eff_type, 1);
                                        // The second status, with amount 200, is only applied when
                                        // the first landed, and it is shown 6 later.
                                        if (app.attack_hit_flg)
                                        {
                                            kyoutuu_stat_set(app, idx, 8, 0, 200, eff_type + 6, 1);
                                        }
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][9] == 14)
                                    {
                                        // Column 9 of 14 applies status 14 the same way.
                                        kyoutuu_stat_set(app, idx, 14, 0, skill_data_tbl[app.skillIdxSta][KEY_DIR_0], eff_type, 1);
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][8] == 133)
                                    {
                                        // btl_chr_flg2 bit value 4 and btl_chr_stat bit 15 are set
                                        // and cleared together. Without the bit, code 133 sets
                                        // them unless column KEY_DIR_1 is 99. With it, or when
                                        // column KEY_DIR_1 is 99, they are cleared only if
                                        // fly_down_chk is non-zero; otherwise a MISS is shown. A
                                        // column KEY_DIR_1 of 98 always sets them.
                                        if (((app.btl_chr_flg2[idx] & 4) == 0 && skill_data_tbl[app.skillIdxSta][KEY_DIR_1] != 99) || skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 98)
                                        {
                                            app.btl_chr_flg2[idx] |= 4;
                                            app.btl_chr_stat[idx] |= (1 << 15);
                                            // stat_counter_set with KEY_DIR_8, 5 and 5 starts the
                                            // counter for this state.
                                            stat_counter_set(app, idx, KEY_DIR_8, 5, 5);
                                        }
                                        else if (fly_down_chk(app, idx) != 0)
                                        {
                                            app.btl_chr_flg2[idx] &= ~4;
                                            app.btl_chr_stat[idx] &= ~(1 << 15);
                                        }
                                        else
                                        {
                                            dam_draw_req(app, idx, 0, 0, 14, 7 + dam_late);
                                        }
                                    }
                                }
                                // Runs once per target, after all damage and follow-up effects.
                                ref_dam_set(app, idx);
                                if (skill_data_tbl[app.skillIdxSta][9] == KEY_DIR_MAX)
                                {
                                    // Requests a move for the actor, passing its queue slot plus
                                    // one as the fourth argument. The recovery branch and the
                                    // shared MISS section make the same call.
                                    chr_move_req(app, shared_data.btl_act_que_tbl[0], 0, 0, shared_data.btl_act_que_tbl[0] + 1, 5, 0, 0);//該当キャラクター移動
                                    // Moves the actor back. Every skill except 188 also raises
                                    // SYS_KEY_BUTTON_OFF in other_flg.
                                    if (app.skillIdxSta != 188)
                                    {
                                        app.other_flg |= SYS_KEY_BUTTON_OFF;
                                    }
                                }
                            }
                            else if (skill_data_tbl[app.skillIdxSta][9] == 8)
                            {
                                // This is the column 2 of 8 path, which has no damage, no
                                // ref_dam_set and no move request. Only this column 9 status or
                                // the column 8 code 86 raise below runs.
                                kyoutuu_stat_set(app, idx, 8, 0, skill_data_tbl[app.skillIdxSta][KEY_DIR_0], eff_type, 1);
                            }
                            else if (skill_data_tbl[app.skillIdxSta][8] == 86)
                            {
                                // dam_eff_type is set to 0 here, where support code 86 gives 3.
                                dam_eff_type = 0;
                                state_flg = skill_data_tbl[app.skillIdxSta][7];
                                // Draw 0 to 99. Each range raises one of stats 0 to 3 by column 7,
                                // each with its own counter. The same table appears as support
                                // code 86 and must stay matched.
                                sataus_flg_add = srnd(app) % 100;
                                if (sataus_flg_add < KEY_DIR_13)
                                {
                                    para_chg_dat_set(app, idx, state_flg, eff_type + dam_late, 0, 5, 8, 11, KEY_DIR_ANA_ALL, 1);
                                }
                                else if (sataus_flg_add < KEY_DIR_ANA_ALL)
                                {
                                    para_chg_dat_set(app, idx, state_flg, eff_type + dam_late, 1, 5, 8, KEY_DIR_0, KEY_DIR_ANA_ALL, 1);
                                }
                                else if (sataus_flg_add < 75)
                                {
                                    para_chg_dat_set(app, idx, state_flg, eff_type + dam_late, 2, 5, 8, KEY_DIR_1, KEY_DIR_ANA_ALL, 1);
                                }
                                else if (sataus_flg_add < 100)
                                {
                                    para_chg_dat_set(app, idx, state_flg, eff_type + dam_late, 3, 5, 8, 14, KEY_DIR_ANA_ALL, 1);
                                }
                                eff_type += 8;
                                app.attack_hit_flg = true;
                            }
                        }
                        else if (skill_data_tbl[app.skillIdxSta][2] == 10 || skill_data_tbl[app.skillIdxSta][2] == 9)
                        {//回復
                            app.btl_pha = KEY_DIR_20;//演出終了
                            app.btlaniTime = app.startbtlaniTime = 7;
                            // idx is saved here and restored after the support effects.
                            steal_idx = idx;
                            // A target with btl_chr_def of -1 gets a MISS unless column 8 is
                            // KEY_DIR_ASTER or KEY_DIR_SC_DN.
                            if (app.btl_chr_def[idx] == -1 && skill_data_tbl[app.skillIdxSta][8] != KEY_DIR_ASTER && skill_data_tbl[app.skillIdxSta][8] != KEY_DIR_SC_DN)
                            {
                                // The MISS number uses 7 + dam_late. attack_hit_flg and
                                // dam_eff_type are cleared, and msg_set_flg stays false, so the
                                // shared MISS section adds no second number.
                                dam_draw_req(app, idx, 0, 0, 14, 7 + dam_late);
                                app.attack_hit_flg = false;
                                dam_eff_type = 0;
                            }
                            else if (skill_data_tbl[app.skillIdxSta][2] == 10)
                            {
                                //スキルステ降下
                                app.btl_chr_flg[(int)shared_data.btl_act_que_tbl[0]] &= ~(1 << 2);
                                //二回行動解除
                                app.btl_chr_flg2[(int)shared_data.btl_act_que_tbl[0]] &= ~0x200;
                                // Unlike the offensive loop, these passes use no msg_set_flg and
                                // do not turn dam_eff_type into 1. The MISS at the end of each
                                // pass depends on attack_hit_flg alone.
                                for (k = 0; k < 2; k++)
                                {
                                    i = 8 + k;
                                    app.attack_hit_flg = false;
                                    // The first pass starts from the status-up display (2). Any
                                    // effect that matches in either pass overwrites it.
                                    if(k == 0)
                                    {
                                        dam_eff_type = 2;
                                    }
                                    // Codes 0 to 3 raise the stat with the same index, by column
                                    // 7, with counters 11, KEY_DIR_0, KEY_DIR_1 and 14 in that
                                    // order.
                                    if (skill_data_tbl[app.skillIdxSta][i] == 1)
                                    {
                                        state_flg = skill_data_tbl[app.skillIdxSta][7];
                                        // Arguments after the amount and offset: stat index (0 to
                                        // 3), 5, 8, that stat's counter, and KEY_DIR_ANA_ALL. The
                                        // offset then restarts at 8.
                                        para_chg_dat_set(app, idx, state_flg, eff_type + dam_late, 1, 5, 8, KEY_DIR_0, KEY_DIR_ANA_ALL, 1);
                                        // eff_type is set to 8, not raised, so a raise in the
                                        // column 9 pass also starts at 8.
                                        eff_type = 8;
                                        app.attack_hit_flg = true;
                                        // The last effect to run decides the value returned, so a
                                        // later pass can replace this 3.
                                        dam_eff_type = 3;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 2)
                                    {
                                        // Code 2 uses column 11 instead of column 7 when column
                                        // KEY_DIR_1 is 99.
                                        state_flg = skill_data_tbl[app.skillIdxSta][7];
                                        if (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 99)
                                        {//空を射抜く皇矢_２戦目はこちら
                                            state_flg = skill_data_tbl[app.skillIdxSta][11];
                                        }
                                        para_chg_dat_set(app, idx, state_flg, eff_type + dam_late, 2, 5, 8, KEY_DIR_1, KEY_DIR_ANA_ALL, 1);
                                        eff_type = 8;
                                        app.attack_hit_flg = true;
                                        dam_eff_type = 3;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 0)
                                    {
                                        state_flg = skill_data_tbl[app.skillIdxSta][7];
                                        // Only the column 9 slot takes its amount from column 11
                                        // when column KEY_DIR_1 is 99.
                                        if (i == 9 && skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 99)
                                        {//先駆け打ち
                                            state_flg = skill_data_tbl[app.skillIdxSta][11];
                                        }
                                        para_chg_dat_set(app, idx, state_flg, eff_type + dam_late, 0, 5, 8, 11, KEY_DIR_ANA_ALL, 1);
                                        eff_type = 8;
                                        app.attack_hit_flg = true;
                                        dam_eff_type = 3;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 3)
                                    {
                                        state_flg = skill_data_tbl[app.skillIdxSta][7];
                                        para_chg_dat_set(app, idx, state_flg, eff_type + dam_late, 3, 5, 8, 14, KEY_DIR_ANA_ALL, 1);
                                        if (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 99)
                                        {//技火とタル
                                            // When column KEY_DIR_1 is 99, the 0x3E00 status bits
                                            // are also reset.
                                            btl_statu_reset(app, idx, 0x3E00);
                                        }
                                        eff_type = 8;
                                        app.attack_hit_flg = true;
                                        dam_eff_type = 3;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 14)
                                    {//ＡＴＢ行動変化
                                        // Code 14 here takes column 11 as the value and leaves
                                        // dam_eff_type at 0.
                                        kyoutuu_stat_set(app, idx, 14, 0, skill_data_tbl[app.skillIdxSta][11], eff_type, 1);
                                        app.attack_hit_flg = true;
                                        dam_eff_type = 0;
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == KEY_DIR_21)
                                    {
                                        app.attack_hit_flg = true;
                                        // Column 11 of 0 sets btl_chr_flg bit 30, which blocks
                                        // every opposing effect. Any other value sets bit 22.
                                        if (skill_data_tbl[app.skillIdxSta][11] == 0)
                                        {
                                            btl_chr_flg_set(app, idx, (1 << 30));
                                        }
                                        else
                                        {
                                            btl_chr_flg_set(app, idx, (1 << 22));
                                        }
                                        dam_eff_type = 3;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 92)
                                    {//蘇生
                                        // Marked as landed even on a living target, so no MISS
                                        // shows for it.
                                        app.attack_hit_flg = true;
                                        // Revival only acts on a dead target. HP and EP are shown
                                        // 10 apart, and stat raises follow after both.
                                        // dam_eff_type is 2 either way.
                                        if (app.btl_chr_hp[idx] <= 0)
                                        {
                                            revival_set(app, idx, skill_data_tbl[app.skillIdxSta][7]);
                                            app.btl_pha = KEY_DIR_20;
                                            btl_msg_log_clear(app);
                                            app.btlaniTime = 0;
                                            // The amounts shown are the target's max HP and then
                                            // its max EP, both with display type KEY_DIR_8.
                                            dam_draw_req(app, idx, app.btl_chr_hp_max[idx], 0, KEY_DIR_8, eff_type + dam_late);
                                            dam_draw_req(app, idx, app.btl_chr_sp_max[idx], 1, KEY_DIR_8, eff_type + 10 + dam_late);
                                            eff_type += 10;
                                            para_all_up_set(app, idx, KEY_DIR_ANA_ALL, eff_type + dam_late);
                                        }
                                        dam_eff_type = 2;//本陣UP
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == KEY_DIR_20)
                                    {
                                        // Same sequence as random outcomes 7, 15 and 21:
                                        // ref_ere_del, bit 14, then counter 14 with 5 and 8.
                                        ref_ere_del(app, idx);
                                        app.attack_hit_flg = true;
                                        btl_chr_flg_set(app, idx, (1 << 14));
                                        stat_counter_set(app, idx, 14, 5, 8);
                                        dam_eff_type = 3;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 86)
                                    {
                                        // The offset grows by 8 afterwards, where codes 0 to 3
                                        // reset it to 8.
                                        dam_eff_type = 3;//ステータスアップを上書き

                                        state_flg = skill_data_tbl[app.skillIdxSta][7];
                                        sataus_flg_add = srnd(app) % 100;
                                        if (sataus_flg_add < KEY_DIR_13)
                                        {
                                            para_chg_dat_set(app, idx, state_flg, eff_type + dam_late, 0, 5, 8, 11, KEY_DIR_ANA_ALL, 1);
                                        }
                                        else if (sataus_flg_add < KEY_DIR_ANA_ALL)
                                        {
                                            para_chg_dat_set(app, idx, state_flg, eff_type + dam_late, 1, 5, 8, KEY_DIR_0, KEY_DIR_ANA_ALL, 1);
                                        }
                                        else if (sataus_flg_add < 75)
                                        {
                                            para_chg_dat_set(app, idx, state_flg, eff_type + dam_late, 2, 5, 8, KEY_DIR_1, KEY_DIR_ANA_ALL, 1);
                                        }
                                        else if (sataus_flg_add < 100)
                                        {
                                            para_chg_dat_set(app, idx, state_flg, eff_type + dam_late, 3, 5, 8, 14, KEY_DIR_ANA_ALL, 1);
                                        }
                                        eff_type += 8;
                                        app.attack_hit_flg = true;
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 149)
                                    {//狂戦士付与
                                        app.attack_hit_flg = true;
                                        // Bits 11 and 20 are cleared first so only one frenzy
                                        // variant is active.
                                        app.btl_chr_flg2[idx] &= ~((1 << 11) | (1 << 20));
                                        if (skill_data_tbl[app.skillIdxSta][11] == 0)
                                        {//１～３回
                                            app.btl_chr_flg2[idx] |= SYS_KEY_BUTTON_ON;
                                        }
                                        else
                                        {//３～５回
                                            app.btl_chr_flg2[idx] |= (1 << 20);
                                        }
                                        // Counter KEY_DIR_11 with 99 and 99.
                                        stat_counter_set(app, idx, KEY_DIR_11, 99, 99);
                                        // agl2 = agl × column 7 / 100. For example, agl 80 at 150
                                        // gives 120.
                                        app.btl_chr_agl2[idx] = (short)(app.btl_chr_agl[idx] * skill_data_tbl[app.skillIdxSta][7] / 100);
                                        if (japan)
                                        {
                                            // The message starts with the target's name from
                                            // emy_name_get and passes KEY_DIR_12 where the other
                                            // messages pass KEY_DIR_18.
                                            btl_msg_log_set(app, emy_name_get(app, idx), "は理性を失った･･", KEY_DIR_12);
                                        }
                                        else
                                        {
                                            btl_msg_log_set(app, emy_name_get(app, idx), " lost their sense of reason...", KEY_DIR_12);
                                        }
                                        // Frenzy ends with dam_eff_type 0.
                                        dam_eff_type = 0;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 110)
                                    {//最大ＥＰをロス、全ステータスが低下
                                        // Code 110 sets btl_chr_flg2 bit 17 with counter
                                        // KEY_DIR_14, 5 and 8.
                                        app.attack_hit_flg = true;
                                        app.btl_chr_flg2[idx] |= (1 << 17);
                                        stat_counter_set(app, idx, KEY_DIR_14, 5, 8);
                                        dam_eff_type = 3;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == KEY_DIR_15)
                                    {
                                        state_flg = skill_data_tbl[app.skillIdxSta][7];
                                        para_chg_dat_set(app, idx, state_flg, eff_type + dam_late, 0, 5, 8, 11, KEY_DIR_ANA_ALL, 1);
                                        // The second raise is shown 6 after the first. Column
                                        // KEY_DIR_1 adds more: 99 lowers stats 6 and 7; 98 raises
                                        // stats 2 and 3 and sets btl_chr_flg2 bit 28; 97 raises 2
                                        // and 3 without the flag.
                                        para_chg_dat_set(app, idx, state_flg, eff_type + dam_late + 6, 1, 5, 8, KEY_DIR_0, KEY_DIR_ANA_ALL, 1);
                                        if (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 99)
                                        {
                                            // The lowers for stats 6 and 7 are shown at KEY_DIR_0
                                            // and KEY_DIR_6 past the first raise's offset.
                                            kyoutuu_stat_set(app, idx, 6, state_flg * -1, 0, eff_type + dam_late + KEY_DIR_0, 1);
                                            kyoutuu_stat_set(app, idx, 7, state_flg * -1, 0, eff_type + dam_late + KEY_DIR_6, 1);
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 98)
                                        {//促進付与
                                            para_chg_dat_set(app, idx, state_flg, eff_type + dam_late + KEY_DIR_0, 2, 5, 8, KEY_DIR_1, KEY_DIR_ANA_ALL, 1);
                                            para_chg_dat_set(app, idx, state_flg, eff_type + dam_late + KEY_DIR_6, 3, 5, 8, 14, KEY_DIR_ANA_ALL, 1);
                                            app.btl_chr_flg2[idx] |= (1 << 28);//促進効果フラグオン
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 97)
                                        {
                                            para_chg_dat_set(app, idx, state_flg, eff_type + dam_late + KEY_DIR_0, 2, 5, 8, KEY_DIR_1, KEY_DIR_ANA_ALL, 1);
                                            para_chg_dat_set(app, idx, state_flg, eff_type + dam_late + KEY_DIR_6, 3, 5, 8, 14, KEY_DIR_ANA_ALL, 1);
                                        }
                                        app.attack_hit_flg = true;
                                        dam_eff_type = 3;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 158)
                                    {//狂化状態
                                        // Code 158 sets btl_chr_flg bit 23 with counter KEY_DIR_9,
                                        // 2 and 2.
                                        app.attack_hit_flg = true;
                                        app.btl_chr_flg[idx] |= (1 << 23);
                                        stat_counter_set(app, idx, KEY_DIR_9, 2, 2);
                                        dam_eff_type = 3;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 83)
                                    {
                                        app.attack_hit_flg = true;
                                        // Bits 11 and 16 are cleared first, so column 11 of 0 and
                                        // of 1 give mutually exclusive states.
                                        app.btl_chr_flg[idx] &= ~((1 << 11) | (1 << 16));
                                        if (skill_data_tbl[app.skillIdxSta][11] == 0)
                                        {
                                            btl_chr_flg_set(app, idx, (1 << 11));
                                            state_flg = skill_data_tbl[app.skillIdxSta][7];
                                            para_chg_dat_set(app, idx, state_flg, eff_type + dam_late, 1, 5, 8, KEY_DIR_0, KEY_DIR_ANA_ALL, 1);
                                            para_chg_dat_set(app, idx, state_flg, eff_type + dam_late + 6, 2, 5, 8, KEY_DIR_1, KEY_DIR_ANA_ALL, 1);
                                        }
                                        else if (skill_data_tbl[app.skillIdxSta][11] == 1)
                                        {
                                            btl_chr_flg_set(app, idx, (1 << 16));
                                        }
                                        // The KEY_DIR_12 counter is set for any column 11 value,
                                        // including values that set neither bit.
                                        stat_counter_set(app, idx, KEY_DIR_12, 1, 1);
                                        dam_eff_type = 3;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 224)
                                    {
                                        // Column 7 of 0 sets btl_chr_flg2 bit 13 with a KEY_DIR_13
                                        // counter. Any other value sets bit 29 with no counter.
                                        app.attack_hit_flg = true;
                                        if (skill_data_tbl[app.skillIdxSta][7] == 0)
                                        {
                                            btl_chr_flg_set2(app, idx, (1 << 13));
                                            stat_counter_set(app, idx, KEY_DIR_13, 2, 2);
                                        }
                                        else
                                        {
                                            btl_chr_flg_set2(app, idx, (1 << 29));
                                        }
                                        dam_eff_type = 3;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 166)
                                    {
                                        app.attack_hit_flg = true;
                                        // The amount is column 7 percent of max EP, capped at
                                        // current EP so it never goes below 0. For example, max
                                        // 200 at 30 gives 60, but only 40 is taken if that is all
                                        // there is. The amount is shown as a gain on the actor.
                                        state_flg = app.btl_chr_sp_max[idx] * skill_data_tbl[app.skillIdxSta][7] / 100;
                                        if (state_flg > app.btl_chr_sp_write[idx])
                                            state_flg = app.btl_chr_sp_write[idx];
                                        app.btl_chr_sp_write[idx] -= state_flg;
                                        app.btl_chr_sp[idx] = app.btl_chr_sp_write[idx];
                                        if (idx < shared_data.btl_ply_max)
                                            app.scr_hensu[410 + app.scr_hensu[269 + idx]] = (short)app.btl_chr_sp[idx];
                                        dam_draw_req(app, shared_data.btl_act_que_tbl[0], state_flg, 1, 14, eff_type + dam_late);

                                        dam_eff_type = 2;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 60)
                                    {
                                        app.attack_hit_flg = true;
                                        // Code 60 sets btl_chr_flg bit 25 through btl_chr_flg_set,
                                        // with no counter.
                                        btl_chr_flg_set(app, idx, (1 << 25));
                                        dam_eff_type = 2;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 222)
                                    {
                                        // A roll below KEY_DIR_ANA_ALL picks HP, otherwise EP.
                                        // Column 7 percent of that max is shown as a gain, so 1000
                                        // max HP at 30 gives 300.
                                        app.attack_hit_flg = true;
                                        if (srnd(app) % 100 < KEY_DIR_ANA_ALL)
                                        {
                                            //HPランダム回復
                                            state_flg = app.btl_chr_hp_max[idx] * skill_data_tbl[app.skillIdxSta][7] / 100;
                                            dam_draw_req(app, idx, state_flg, 0, 14, eff_type + dam_late);
                                        }
                                        else
                                        {
                                            //EPランダム回復
                                            state_flg = app.btl_chr_sp_max[idx] * skill_data_tbl[app.skillIdxSta][7] / 100;
                                            dam_draw_req(app, idx, state_flg, 1, 14, eff_type + dam_late);
                                        }
                                        dam_eff_type = 2;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 181)
                                    {//ほしょく
                                        // Works only on an enemy other than the actor. The actor
                                        // gains the target's current HP and EP only while alive.
                                        // Each of the actor's bonus stats grows by a fifth of the
                                        // target's, so str 103 adds 20.
                                        if (idx != shared_data.btl_act_que_tbl[0] && idx >= shared_data.btl_ply_max)
                                        {
                                            state_flg = app.btl_chr_hp[idx];
                                            sataus_flg_add = app.btl_chr_sp[idx];

                                            if (app.btl_chr_hp[(int)shared_data.btl_act_que_tbl[0]] > 0)
                                            {
                                                //HP EP回復
                                                if (state_flg > 0)
                                                {
                                                    dam_draw_req(app, shared_data.btl_act_que_tbl[0], state_flg, 0, 14, eff_type + dam_late);
                                                    // The offset grows by 4 after each gain shown, so
                                                    // the HP and EP numbers are 4 apart.
                                                    eff_type += 4;
                                                }
                                                if (sataus_flg_add > 0)
                                                {
                                                    dam_draw_req(app, shared_data.btl_act_que_tbl[0], sataus_flg_add, 1, 14, eff_type + dam_late);
                                                    eff_type += 4;
                                                }
                                                //ステータスアップ
                                                app.btl_chr_atk2[(int)shared_data.btl_act_que_tbl[0]] += (short)(app.btl_chr_str[idx] / 5);
                                                app.btl_chr_def2[(int)shared_data.btl_act_que_tbl[0]] += (short)(app.btl_chr_def[idx] / 5);
                                                app.btl_chr_agl2[(int)shared_data.btl_act_que_tbl[0]] += (short)(app.btl_chr_agl[idx] / 5);
                                                app.btl_chr_mnd2[(int)shared_data.btl_act_que_tbl[0]] += (short)(app.btl_chr_mnd[idx] / 5);
                                                app.btl_chr_mdef2[(int)shared_data.btl_act_que_tbl[0]] += (short)(app.btl_chr_mdef[idx] / 5);
                                            }
                                            // hoshoku_flg is raised only around btl_death_set and
                                            // must be lowered again afterwards.
                                            app.hoshoku_flg = true;

                                            // The target is removed with btl_death_set even when
                                            // the actor is dead and gained nothing.
                                            btl_death_set(app, idx, 0);
                                            app.hoshoku_flg = false;
                                            dam_eff_type = 3;
                                        }
                                        else
                                        {
                                            //捕れなかった
                                            dam_draw_req(app, idx, 0, 0, 14, eff_type + dam_late);
                                            if (japan)
                                            {
                                                btl_msg_log_set(app, "うまく捕らえられなかった･･･", string.Empty, KEY_DIR_18);
                                            }
                                            else
                                            {
                                                btl_msg_log_set(app, " could not get ahold of it...", string.Empty, KEY_DIR_18);
                                            }

                                        }
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 139)
                                    {
                                        ref_ere_del(app, idx);
                                        // 139 clears bit 16 before setting bit 14. 227 sets bit 16
                                        // without clearing bit 14.
                                        app.btl_chr_flg2[idx] &= ~(1 << 16);
                                        app.attack_hit_flg = true;
                                        app.btl_chr_flg2[idx] |= (1 << 14);//エナジースキルカウンター
                                        // Codes 139 and 227 both set counter KEY_DIR_5 with 3 and
                                        // 5.
                                        stat_counter_set(app, idx, KEY_DIR_5, 3, 5);
                                        if (japan)
                                        {
                                            btl_msg_log_set(app, "エナジ･ブレイクスキルスキルダメージを", string.Empty, KEY_DIR_18);
                                            btl_msg_log_set2(app, "しばらく反射するようになった！", KEY_DIR_18);
                                        }
                                        else
                                        {
                                            btl_msg_log_set(app, "Energi skill and break skill damage ", string.Empty, KEY_DIR_18);
                                            btl_msg_log_set2(app, "will be temporarily countered!", KEY_DIR_18);
                                        }
                                        dam_eff_type = 3;
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 227)
                                    {
                                        ref_ere_del(app, idx);
                                        app.attack_hit_flg = true;
                                        app.btl_chr_flg2[idx] |= (1 << 16);//エナジースキルダメージ強化
                                        stat_counter_set(app, idx, KEY_DIR_5, 3, 5);
                                        if (japan)
                                        {
                                            btl_msg_log_set(app, "エナジ･ブレイクスキルダメージに", string.Empty, KEY_DIR_18);
                                            btl_msg_log_set2(app, "しばらく強くなった！", KEY_DIR_18);
                                        }
                                        else
                                        {
                                            btl_msg_log_set(app, "Energi skill and break skill damage ", string.Empty, KEY_DIR_18);
                                            btl_msg_log_set2(app, "temporarily strengthened!", KEY_DIR_18);
                                        }
                                        dam_eff_type = 3;
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 150)
                                    {//亜空結界
                                        app.attack_hit_flg = true;
                                        // Bits 7 and 15 are exclusive: each result clears the
                                        // other before setting its own.
                                        if (srnd(app) % 100 < KEY_DIR_ANA_ALL)
                                        {
                                            app.btl_chr_flg2[idx] &= ~(1 << 15);
                                            app.btl_chr_flg2[idx] |= (1 << 7);
                                            if (japan)
                                            {
                                                btl_msg_log_set(app, "物理攻撃に強くなったようだ", string.Empty, KEY_DIR_18);
                                            }
                                            else
                                            {
                                                btl_msg_log_set(app, "Strengthened against physical attacks!", string.Empty, KEY_DIR_18);
                                            }
                                            // Both results set the same KEY_DIR_7 counter with 99
                                            // and 99.
                                            stat_counter_set(app, idx, KEY_DIR_7, 99, 99);
                                        }
                                        else
                                        {
                                            app.btl_chr_flg2[idx] &= ~(1 << 7);
                                            app.btl_chr_flg2[idx] |= (1 << 15);
                                            if (japan)
                                            {
                                                btl_msg_log_set(app, "魔法攻撃に強くなったようだ", string.Empty, KEY_DIR_18);
                                            }
                                            else
                                            {
                                                btl_msg_log_set(app, "Strengthened against magical attacks!", string.Empty, KEY_DIR_18);
                                            }
                                            stat_counter_set(app, idx, KEY_DIR_7, 99, 99);
                                        }
                                        dam_eff_type = 3;
                                        // moji_time is set to KEY_DIR_18 after either result.
                                        app.moji_time = KEY_DIR_18;
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == KEY_DIR_8)
                                    {//蘇生
                                        app.attack_hit_flg = true;
                                        // Applies to party targets, or to any target when the
                                        // actor is an enemy, and only to a dead one. When column
                                        // KEY_DIR_1 is 99, the revived target's time count is
                                        // zeroed.
                                        if (idx < shared_data.btl_ply_max || shared_data.btl_act_que_tbl[0] >= shared_data.btl_ply_max)
                                        {
                                            if (app.btl_chr_hp[idx] <= 0)
                                            {
                                                // revival_set takes column 7. btl_pha, the log and
                                                // btlaniTime are then reset as for code 92.
                                                revival_set(app, idx, skill_data_tbl[app.skillIdxSta][7]);
                                                app.btl_pha = KEY_DIR_20;
                                                btl_msg_log_clear(app);
                                                app.btlaniTime = 0;
                                                if (skill_data_tbl[app.skillIdxSta][KEY_DIR_1] == 99)
                                                {//行動力99
                                                    app.btl_act_que_time_cnt[idx] = 0;
                                                    app.subsuteyu_flg = true;
                                                }
                                                dam_eff_type = 3;
                                            }
                                        }
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 84)
                                    {//先手必勝
                                        // The actor is at queue position 0. Excluding it keeps the
                                        // target's position at 1 or more, so the shifting loop's j
                                        // != 1 stop is reached, provided que_tbl_pos_get returns
                                        // the target's queue position.
                                        if (idx != shared_data.btl_act_que_tbl[0])
                                        {
                                            app.btl_act_que_time_cnt[idx] = app.btl_act_que_time_cnt[(int)shared_data.btl_act_que_tbl[0]];

                                            // The entries from position 1 up to the target's old
                                            // position move back one place, and the target goes in
                                            // at position 1, directly after the actor. For
                                            // example, [A, B, C, T] becomes [A, T, B, C]. Its time
                                            // count is copied from the actor first.
                                            state_flg = que_tbl_pos_get(app, idx);
                                            // j steps down from the target's old position to 2,
                                            // copying each entry one place back. From position 3,
                                            // entry 3 takes entry 2 and then entry 2 takes entry
                                            // 1.
                                            for (j = state_flg; j != 1; j--)
                                            {
                                                shared_data.btl_act_que_tbl[j] = shared_data.btl_act_que_tbl[j - 1];
                                            }
                                            // The target slot is stored as a short in position 1.
                                            shared_data.btl_act_que_tbl[1] = (short)idx;
                                            app.attack_hit_flg = true;
                                            app.btlaniTime = 0;
                                            dam_eff_type = 3;
                                        }
                                        else
                                        {
                                            // Targeting the actor itself shows a zero number and
                                            // leaves attack_hit_flg false, so the end-of-pass MISS
                                            // also runs.
                                            dam_draw_req(app, idx, 0, 0, 14, eff_type + dam_late);
                                        }
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 61)
                                    {
                                        app.attack_hit_flg = true;
                                        // EP gain of column 7 percent of max EP. For example, 300
                                        // at 20 gives 60.
                                        app.btl_damage_point = app.btl_chr_sp_max[idx] * skill_data_tbl[app.skillIdxSta][7] / 100;
                                        // The EP gain is shown at dam_late alone, without
                                        // eff_type.
                                        dam_draw_req(app, idx, app.btl_damage_point, 1, KEY_DIR_8, dam_late);
                                        dam_eff_type = 2;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == KEY_DIR_7)
                                    {//ヒエンソウ（HP回復）
                                        app.attack_hit_flg = true;
                                        // Healing comes from heel_hp_damage_get, using the actor's
                                        // mnd plus its bonus mnd.
                                        app.btl_damage_point = heel_hp_damage_get(app, app.btl_chr_mnd[(int)shared_data.btl_act_que_tbl[0]] + app.btl_chr_mnd2[(int)shared_data.btl_act_que_tbl[0]], app.skillIdxSta);
                                        // Shown at eff_type + dam_late with display type
                                        // KEY_DIR_8.
                                        dam_draw_req(app, idx, app.btl_damage_point, 0, KEY_DIR_8, eff_type + dam_late);
                                        dam_eff_type = 2;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 94)
                                    {//経験値UP
                                        app.attack_hit_flg = true;
                                        app.get_exp_late2 = 2;
                                        dam_eff_type = 3;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 177)
                                    {
                                        app.attack_hit_flg = true;
                                        app.get_gold_late2 = 2;
                                        dam_eff_type = 3;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == 202)
                                    {//状態異常すべて解除
                                        app.attack_hit_flg = true;
                                        // bad_stat_del runs before the 0x3E00 reset.
                                        bad_stat_del(app, idx);
                                        btl_statu_reset(app, idx, 0x3E00);
                                        // Shows a max-HP gain after the clear.
                                        dam_draw_req(app, idx, app.btl_chr_hp_max[idx], 0, 14, eff_type + dam_late);
                                        eff_type = 8;
                                        dam_eff_type = 3;//ステータスアップを上書き
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][i] == KEY_DIR_ASTER || skill_data_tbl[app.skillIdxSta][i] == KEY_DIR_SC_DN)
                                    {
                                        // The low two bits of btl_moji_flg are cleared whether or
                                        // not the display ends.
                                        app.btl_moji_flg &= ~3;
                                        // KEY_DIR_ASTER always ends the display. KEY_DIR_SC_DN
                                        // needs the SYS_KEY_BUTTON_MOVE_END bits in other_flg
                                        // first.
                                        if (skill_data_tbl[app.skillIdxSta][i] != KEY_DIR_SC_DN || (app.other_flg & SYS_KEY_BUTTON_MOVE_END) != 0)
                                        {
                                            // Clears other_flg bit value 0x400, zeroes btlaniTime
                                            // and sets btl_pha 5.
                                            app.other_flg &= ~0x400;
                                            app.btlaniTime = 0;
                                            app.btl_pha = 5;//演出終了
                                            btl_msg_log_clear(app);
                                            app.attack_hit_flg = true;
                                        }
                                        // dam_eff_type is 0 for both codes.
                                        dam_eff_type = 0;
                                    }
                                    // Cleared at the end of each support pass, so heal amounts
                                    // stored above do not stay in btl_damage_point.
                                    app.btl_damage_point = 0;
                                    // In support skills, codes -1, 141, 216 and 217 never show a
                                    // MISS.
                                    if (app.attack_hit_flg == false && skill_data_tbl[app.skillIdxSta][i] != -1 && skill_data_tbl[app.skillIdxSta][i] != 141 && skill_data_tbl[app.skillIdxSta][i] != 216 && skill_data_tbl[app.skillIdxSta][i] != 217)
                                    {//MISS表記
                                        app.btl_pha = KEY_DIR_20;
                                        dam_draw_req(app, idx, 0, 0, 14, dam_late + eff_type);
                                        eff_type = 8;
                                    }
                                }
                            }
                            else if (skill_data_tbl[app.skillIdxSta][2] == 9)
                            {
                                // Column 2 of 9 has no loop and reads column 8 only.
                                if (skill_data_tbl[app.skillIdxSta][8] == KEY_DIR_5)
                                {
                                    dam_eff_type = 2;//ステータスアップを上書き
                                    // Resets the 0x3E00 status bits and gives no heal.
                                    btl_statu_reset(app, idx, 0x3E00);
                                }
                                else
                                {
                                    app.btl_damage_point = skill_data_tbl[app.skillIdxSta][7];
                                    dam_eff_type = 2;
                                    app.attack_hit_flg = true;
                                    // The heal comes from heel_hp_damage_get using the actor's mnd
                                    // plus bonus mnd. Codes 72 and 59 replace it below.
                                    app.btl_damage_point = heel_hp_damage_get(app, app.btl_chr_mnd[(int)shared_data.btl_act_que_tbl[0]] + app.btl_chr_mnd2[(int)shared_data.btl_act_que_tbl[0]], app.skillIdxSta);
                                    // Code 72 heals a flat column KEY_DIR_0. Code 59 heals column
                                    // 7 percent of the target's max HP, so 800 at 25 gives 200.
                                    if (skill_data_tbl[app.skillIdxSta][8] == 72)
                                    {
                                        app.btl_damage_point = skill_data_tbl[app.skillIdxSta][KEY_DIR_0];
                                    }
                                    else if (skill_data_tbl[app.skillIdxSta][8] == 59)
                                    {
                                        app.btl_damage_point = app.btl_chr_hp_max[idx] * skill_data_tbl[app.skillIdxSta][7] / 100;
                                    }
                                    // Unlike the support passes, btl_damage_point keeps the heal
                                    // amount after this call.
                                    dam_draw_req(app, idx, app.btl_damage_point, 0, KEY_DIR_8, eff_type + dam_late);
                                    eff_type += 8;
                                }
                                app.btl_pha = KEY_DIR_20;//ダメージ表示終了
                            }
                            // Restores idx before the move and ref_dam_set. Unlike the offensive
                            // branch, this move leaves other_flg unchanged.
                            idx = steal_idx;
                            if (skill_data_tbl[app.skillIdxSta][9] == KEY_DIR_MAX)
                            {
                                chr_move_req(app, shared_data.btl_act_que_tbl[0], 0, 0, shared_data.btl_act_que_tbl[0] + 1, 5, 0, 0);//該当キャラクター移動
                            }
                            // ref_dam_set runs for the restored target on each recovery path,
                            // including the btl_chr_def -1 MISS.
                            ref_dam_set(app, idx);
                        }
                    }
                    else
                    {
                        // A target that ace_shade_chk stops still gets ref_dam_set, then a MISS.
                        ref_dam_set(app, idx);
                        msg_set_flg = true;
                    }
                }
                else
                {
                    // Targets with a bit of the 17301504 mask, or that fail the code 140 or 126
                    // test, come here.
                    ref_dam_set(app, idx);
                    msg_set_flg = true;
                }
            }
            // Shared MISS handling for every path above that left msg_set_flg set.
            if (msg_set_flg)//攻撃無命中
            {
                // Opposing targets, and column 2 of 10 or 8, get a MISS. Other skills with column
                // 9 of KEY_DIR_MAX move the actor back instead, unless death_set_flg is set.
                if (skill_data_tbl[app.skillIdxSta][3] != KEY_DIR_1 && skill_data_tbl[app.skillIdxSta][3] != KEY_DIR_3 && skill_data_tbl[app.skillIdxSta][3] != 11 && skill_data_tbl[app.skillIdxSta][3] != 8 && skill_data_tbl[app.skillIdxSta][3] != 6 && skill_data_tbl[app.skillIdxSta][2] != 1)
                {//相手が敵
                    dam_draw_req(app, idx, 0, 0, 10, dam_late);//MISS
                }
                else if (skill_data_tbl[app.skillIdxSta][2] == 10 || skill_data_tbl[app.skillIdxSta][2] == 8)
                {
                    dam_draw_req(app, idx, 0, 0, 10, dam_late);//MISS
                }
                else if (skill_data_tbl[app.skillIdxSta][9] == KEY_DIR_MAX)
                {//射程を見る
                    // The move is skipped while death_set_flg is set. The SYS_KEY_BUTTON_OFF step
                    // below does not depend on it.
                    if(app.death_set_flg == false)
                    {
                        chr_move_req(app, shared_data.btl_act_que_tbl[0], 0, 0, shared_data.btl_act_que_tbl[0] + 1, 5, 0, 0);//該当キャラクター移動
                    }
                    // Skills 187 and 207 do not raise SYS_KEY_BUTTON_OFF here; the damage branch
                    // exempts 188 instead.
                    if (app.skillIdxSta != 187 && app.skillIdxSta != 207)
                    {
                        app.other_flg |= SYS_KEY_BUTTON_OFF;
                    }
                }
                // Keeps a KEY_DIR_21 phase set by a drain or buff removal.
                if (app.btl_pha != KEY_DIR_21)
                {
                    app.btl_pha = KEY_DIR_20;
                }
                app.attack_hit_flg = false;
                // attack_hit_flg and ran_move_mode are cleared after the MISS.
                app.ran_move_mode = 0;
            }
            // Reached by every path that does not return early. The early returns leave
            // Attack_Target as it was.
            app.Attack_Target = (short)idx;
        }


        // 0 when the effect is still playing; otherwise the value the branches above left.
        return dam_eff_type;
    }
    
}
