using System;
using System.Collections.Generic;

namespace PlatformExtension
{
    /// <summary>
    /// Keeps the browser sessions by context id, one of them active at a time, and tells its
    /// listeners when a session's state is to be loaded or saved.
    /// </summary>
    public class StateManager
    {
        private Dictionary<long, SessionState> sessions = new Dictionary<long, SessionState>();
        private SessionState activeSession;

        /// <summary>
        /// Why a session's state is loaded.
        /// </summary>
        public enum LoadHint
        {
            /// <summary>The session is active for the first time.</summary>
            Activation,

            /// <summary>The session is active again after another one was.</summary>
            Reactivated
        }

        /// <summary>
        /// Why a session's state is saved.
        /// </summary>
        public enum SaveHint
        {
            /// <summary>The session is being destroyed.</summary>
            SessionBeingDestroyed,

            /// <summary>Another session becomes active.</summary>
            BetweenSessionReactivations
        }

        public event Action<SessionState, LoadHint> LoadState;

        public event Action<SessionState, SaveHint> SaveState;

        /// <summary>
        /// The active session, or null when none is active.
        /// </summary>
        public SessionState ActiveSession
        {
            get { return activeSession; }
        }

        /// <summary>
        /// Creates the session of a context and the WebBrowser for it; the host must have the
        /// browser node of that id. The last two arguments are not used.
        /// </summary>
        public void CreateNewSession(long contextId, int reserved, int flags)
        {
            sessions.Add(contextId, new SessionState(contextId));
        }

        /// <summary>
        /// Makes a session the active one. The session that was active saves its state
        /// (BetweenSessionReactivations), and the new one loads it (Activation the first time,
        /// Reactivated after that). Activating the active session does nothing.
        /// </summary>
        public void ActivateSession(long contextId)
        {
            SessionState session = sessions[contextId];
            if (session == activeSession)
            {
                return;
            }

            if (activeSession != null && SaveState != null)
            {
                SaveState(activeSession, SaveHint.BetweenSessionReactivations);
            }

            activeSession = session;
            LoadHint hint = session.Activated ? LoadHint.Reactivated : LoadHint.Activation;
            session.Activated = true;
            if (LoadState != null)
            {
                LoadState(session, hint);
            }
        }

        /// <summary>
        /// Saves the state of a session (SessionBeingDestroyed), then disposes it with its browser.
        /// An unknown id does nothing.
        /// </summary>
        public void DestroySession(long contextId)
        {
            SessionState session;
            if (!sessions.TryGetValue(contextId, out session))
            {
                return;
            }

            if (SaveState != null)
            {
                SaveState(session, SaveHint.SessionBeingDestroyed);
            }

            sessions.Remove(contextId);
            if (session == activeSession)
            {
                activeSession = null;
            }

            session.Dispose();
        }

        public void DestroyAllSessions()
        {
            foreach (long contextId in new List<long>(sessions.Keys))
            {
                DestroySession(contextId);
            }
        }
    }
}
