/*
 * Holds the master who last offered the cerebellum, tied to the current Run instance, and both the
 * getter and Record clear it whenever that run has changed.
 */
using RoR2;
using UnityEngine;

namespace SpexSoftlockFix;

/// <summary>
/// 记录当前一轮中供奉暴露小脑的玩家, 用于被踢出后的返还。 | Tracks which master offered the Exposed Cerebellum this run, used to refund it on ejection.
/// 只存在于服务端, 在每局开始时丢弃旧引用。 | Server-only state, dropped at the start of every run.
/// </summary>
internal static class SpexRunState
{
    private static Run _run;
    private static CharacterMaster _submitter;

    internal static CharacterMaster Submitter
    {
        get
        {
            Sync();
            return _submitter;
        }
    }

    internal static void Record(CharacterMaster master)
    {
        Sync();
        _submitter = master;
    }

    /// <summary>
    /// A new or absent run differs by reference, which clears the stale submitter before it can be
    /// read or overwritten.
    /// </summary>
    private static void Sync()
    {
        if (Run.instance != _run)
        {
            _run = Run.instance;
            _submitter = null;
        }
    }
}
