/*
 * Turns game moments into named analytics events passed to GA.API. Some events are one-time funnel
 * milestones guarded by flags on Backup.instance, some carry a level in their id, and the central
 * GameAnalytics method maps a GameState plus level statistics to design and business events.
 * GameAnalytics checks purchase, booster-use and lives-out states first and returns early for
 * them. It then emits first-try, pass or replay metrics depending on isCurrentLevel, then tutorial
 * funnel steps, and finally a fail metric. The six tutorial counters live on the instance and keep
 * growing across calls until ResetCounters zeroes them.
 */
using UnityEngine;
using System;

public class BackOffice
{
    /// <summary>
    /// Per-instance sequence numbers embedded in the tutorial funnel event ids; each is incremented
    /// only when GameAnalytics runs with isTrueTutorial set.
    /// </summary>
    private int m_tutorTapSrcCounter = 0;
    private int m_tutorTapDstCounter = 0;
    private int m_tutorFreeSelectCounter = 0;
    private int m_tutorFreeMoveCounter = 0;
    private int m_tutorFreeResultCounter = 0;
    private int m_tutorStepCounter = 0;

    /// <summary>
    /// Call at the start of a tutorial run so its numbered ids restart at 01; otherwise numbering
    /// continues from the previous run.
    /// </summary>
    public void ResetCounters()
    {
        m_tutorTapSrcCounter = 0;
        m_tutorTapDstCounter = 0;
        m_tutorFreeSelectCounter = 0;
        m_tutorFreeMoveCounter = 0;
        m_tutorFreeResultCounter = 0;
        m_tutorStepCounter = 0;
    }

    public void GameAnaliticsInstall()
    {
        GA.API.Design.NewEvent("CSS:INST", 1f);
    }

    /// <summary>
    /// The flag is set before the event is sent, so repeated calls send nothing until the flag is
    /// cleared elsewhere; the other First methods follow the same pattern with their own flags.
    /// </summary>
    public void GameAnaliticsFirstMap()
    {
        if (Backup.instance.gaFirstMap == 0)
        {
            Backup.instance.gaFirstMap = 1;
            GA.API.Design.NewEvent("FNL:FIRST:MAP", 1.0f);
        }
    }

    public void GameAnaliticsFirstIntroPage2()
    {
        if (Backup.instance.gaFirstTouch == 0)
        {
            Backup.instance.gaFirstTouch = 1;
            GA.API.Design.NewEvent("FNL:FIRST:TOUCHFIRST", 1.0f);
        }
    }

    public void GameAnaliticsFirstPassIntro()
    {
        if (Backup.instance.gaFirstPassIntro == 0)
        {
            Backup.instance.gaFirstPassIntro = 1;
            GA.API.Design.NewEvent("FNL:FIRST:PASSINTRO", 1.0f);
        }
    }

    public void GameAnaliticsFirstStartPlay()
    {
        if (Backup.instance.gaFirstPlay == 0)
        {
            Backup.instance.gaFirstPlay = 1;
            GA.API.Design.NewEvent("FNL:FIRST:STARTPLAY", 1.0f);
        }
    }

    public void GameAnaliticsPass50(int level)
    {
        // {0:000} zero-pads the level to three digits: level 7 gives FNL:LVL:PASSPERC:007:50, and
        // levels above 999 simply print more digits.
        string design = string.Format("FNL:LVL:PASSPERC:{0:000}:50", level);
        GA.API.Design.NewEvent(design, 1.0f);
    }

    public void GameAnaliticsTutorFree(int level)
    {
        string design = string.Format("FNL:TUT:FREE:BEGIN:{0:000}", level);
        GA.API.Design.NewEvent(design, 1.0f);
    }

    public void GameAnaliticsLoginFB()
    {
        int currLevelNumber = CommonSpace.instance.mapModel.GetCurrentLevelNum();
        string design = string.Format("CSS:LOGINFB:{0:000}", currLevelNumber);
        GA.API.Design.NewEvent(design);
    }

    /// <summary>
    /// Sent after each of the three purchase states, alongside the purchase-specific events.
    /// </summary>
    private void Payment()
    {
        GA.API.Design.NewEvent("CSS:PAYMENT", 1.0f);
    }

    /// <summary>
    /// The order of checks matters: purchase, booster-use and zero-lives states return before any
    /// level metrics, and the replay branch returns before the funnel block, so each call emits
    /// only the group its state and isCurrentLevel select.
    /// </summary>
    public void GameAnalytics(GameState state, int level, int inventory, int moves, float time, 
        bool isCurrentLevel, bool isTrueTutorial)
    {
        if (state == GameState.BUY_LIFE)
        {
            GA.API.Design.NewEvent(string.Format("LIFE:BUY:{0:000}", level));
            GA.API.Business.NewEvent(string.Format("BUY:LIFE"), "USD", 100);
            Payment();

            return;
        }
        if (state == GameState.BUY_INVENTORY)
        {
            GA.API.Design.NewEvent(string.Format("BOOST:BUY:{0:000}", level));
            // inventory becomes a two-digit suffix, so 3 gives BUY:BOOST:03; the business amount
            // is the fixed 100 here, as it is for lives and moves.
            GA.API.Business.NewEvent(string.Format("BUY:BOOST:{0:00}", inventory), "USD", 100);
            Payment();

            return;
        }
        if (state == GameState.BUY_MOVES)
        {
            GA.API.Design.NewEvent(string.Format("MOVES:BUY:{0:000}", level));
            GA.API.Business.NewEvent(string.Format("BUY:MOVES:{0:00}", inventory), "USD", 100);
            Payment();

            return;
        }
        // A booster use with inventory 0 or less falls through to the level metrics instead of
        // returning.
        if (state == GameState.USE_INVENTORY && inventory > 0)
        {
            GA.API.Design.NewEvent(string.Format("MGC:USE:{0:00}", inventory), 1f);
            return;
        }
        // Giving up is reported on its own only when no lives remain; otherwise it continues to
        // the checks below.
        if (state == GameState.PLAYER_GAVE_UP && CommonSpace.instance.livesSystem.lives == 0)
        {
            GA.API.Design.NewEvent(string.Format("LIFE:ZERO:{0:000}", level));

            return;
        }

        if (isCurrentLevel)
        {
            // Only when currLevelRetries is exactly 1 do these FIRST events record whether the
            // attempt failed and whether boosters were used.
            if (Backup.instance.currLevelRetries == 1)
            {
                if (state == GameState.PLAYER_WON || state == GameState.TUTOR_END)
                {
                    GA.API.Design.NewEvent(string.Format("FIRST:ISFAIL:{0:000}", level), 0f);
                    GA.API.Design.NewEvent(string.Format("FIRST:ISMGC:{0:000}", level), 
                        CommonSpace.instance.usedInventories == 0 ? 0f : 1f);
                }
                else if (state == GameState.PLAYER_LOOSE)
                {
                    GA.API.Design.NewEvent(string.Format("FIRST:ISFAIL:{0:000}", level), 1f);
                    GA.API.Design.NewEvent(string.Format("FIRST:ISMGC:{0:000}", level), 
                        CommonSpace.instance.usedInventories == 0 ? 0f : 1f);
                }
            }
            if (state == GameState.PLAYER_WON || state == GameState.TUTOR_END)
            {
                GA.API.Design.NewEvent(string.Format("PASS:TRY:{0:000}", level), Backup.instance.currLevelRetries);
                GA.API.Design.NewEvent(string.Format("PASS:RMOV:{0:000}", level), moves);
                // time is divided by 60 before sending, so 90 becomes 1.5.
                GA.API.Design.NewEvent(string.Format("PASS:TIME:{0:000}", level), time / 60);
                GA.API.Design.NewEvent(string.Format("PASS:MAGIC:{0:000}", level), CommonSpace.instance.usedInventories);
                GA.API.Design.NewEvent(string.Format("PASS:ISMGC:{0:000}", level), 
                    CommonSpace.instance.usedInventories == 0 ? 0f : 1f);  

                int stars = CommonSpace.instance.levelsRubySystem.GetStarsForLevel(level); 
                GA.API.Design.NewEvent(string.Format("PASS:RUBY:{0:000}", level), stars);
                DateTime regDate = Backup.instance.regDate;
                // MinValue means no date is stored, and both day events are skipped; the day count
                // is clamped to zero when the stored date lies after today.
                if (regDate != DateTime.MinValue)
                {
                    int days = Mathf.Max(0, (DateTime.Today.Subtract(regDate)).Days);
                    GA.API.Design.NewEvent(string.Format("PASS:PDAYS:{0:000}", level), days);
                    // This event inverts the pair, putting the day count in the id and the level
                    // in the value: day 3 on level 12 sends PDAY:LVL:03 with 12.
                    GA.API.Design.NewEvent(string.Format("PDAY:LVL:{0:00}", days), level);
                }
            }
        }
        else
        {
            if (state == GameState.PLAYER_WON || state == GameState.TUTOR_END)
            {
                // For a replayed level the value is the current map level, not the replayed one.
                GA.API.Design.NewEvent(string.Format("REPL:LVL:{0:000}", level), 
                    CommonSpace.instance.mapModel.GetCurrentLevelNum());
                int stars = CommonSpace.instance.levelsRubySystem.GetStarsForLevel(level); 
                GA.API.Design.NewEvent(string.Format("REPL:RUBY:{0:000}", level), stars);
                return;
            }
        }

        {
            // Reached by current-level states and by replay states other than a win. Tutorial
            // branches count only when isTrueTutorial is true, and the prefix increment makes the
            // first step of a run 01, e.g. FNL:TUT:STEP:005:01.
            if (state == GameState.TUTOR_INTRO || state == GameState.INTRO)
            {
                GA.API.Design.NewEvent(string.Format("FNL:LVL:INTRO:{0:000}", level), 1f);
            }
            else if (state == GameState.TUTOR_OPPONENT_FIRST_STEP ||
                state == GameState.TUTOR_OPPONENT_STEP ||
                state == GameState.TUTOR_CONTINUE_PLAYER_STEP)
            {
                if (isTrueTutorial)
                {
                    GA.API.Design.NewEvent(
                        string.Format("FNL:TUT:STEP:{0:000}:{1:00}", level, ++m_tutorStepCounter), 1f);
                }
            }
            else if (state == GameState.TUTOR_PLAYER_SOURCE_SELECTED)
            {
                if (isTrueTutorial)
                {
                    ++m_tutorTapSrcCounter;
                    // Level 1 also gets a fixed id without the counter, next to the numbered one.
                    if (level == 1)
                    {
                        GA.API.Design.NewEvent("FNL:TUT:SRC:001", 1f);
                    }
                    GA.API.Design.NewEvent(
                        string.Format("FNL:TUT:TAPSRC:{0:000}:{1:00}", level, m_tutorTapSrcCounter), 1f);
                }
            }
            else if (state == GameState.TUTOR_PLAYER_TARGET_SELECTED ||
                state == GameState.TUTOR_PLAYER_TARGET_NOT_REACHABLE_SELECTED)
            {
                if (isTrueTutorial)
                {
                    ++m_tutorTapDstCounter;
                    if (level == 1)
                    {
                        GA.API.Design.NewEvent("FNL:TUT:DST:001", 1f);
                    }
                    GA.API.Design.NewEvent(
                        string.Format("FNL:TUT:TAPDST:{0:000}:{1:00}", level, m_tutorTapDstCounter), 1f);
                }
            }
            else if (state == GameState.PLAYER_SELECT_SOURCE)
            {
                if (isTrueTutorial)
                {
                    ++m_tutorFreeSelectCounter;
                    if (level == 1)
                    {
                        GA.API.Design.NewEvent("FNL:TUT:FREESELECT:001", 1f);
                    }
                    GA.API.Design.NewEvent(
                        string.Format("FNL:TUT:FREE:SELECT:{0:000}:{1:00}", level, m_tutorFreeSelectCounter), 1f);
                }
            }
            else if (state == GameState.PLAYER_STEP)
            {
                if (isTrueTutorial)
                {
                    ++m_tutorFreeMoveCounter;
                    if (level == 1)
                    {
                        GA.API.Design.NewEvent("FNL:TUT:FREEMOVE:001", 1f);
                    }
                    GA.API.Design.NewEvent(
                        string.Format("FNL:TUT:FREE:MOVE:{0:000}:{1:00}", level, m_tutorFreeMoveCounter), 1f);
                }
            }
            else if (state == GameState.UPDATE_PLAYER_STATE)
            {
                if (isTrueTutorial)
                {
                    GA.API.Design.NewEvent(
                        string.Format("FNL:TUT:FREE:RESULT:{0:000}:{1:00}", level, ++m_tutorFreeResultCounter), 1f);
                }
            }
            else if (state == GameState.TUTOR_AVATARS || state == GameState.AVATARS)
            {
                GA.API.Design.NewEvent(string.Format("FNL:LVL:BEGPLAY:{0:000}", level), 1f);
            }
        }

        // A loss on the current level reaches this switch after the FIRST events above, so a loss
        // while currLevelRetries is 1 also sends FIRST:ISFAIL and FIRST:ISMGC before FAIL:ISMGC.
        switch (state)
        {
        case GameState.PLAYER_LOOSE:
            GA.API.Design.NewEvent(string.Format("FAIL:ISMGC:{0:000}", level), 
                CommonSpace.instance.usedInventories == 0 ? 0f : 1f);
            break;
        }
    }
}
