using System;
using Sollemex.DXSoundBase;
using Sollemex.UtilsBase;

namespace Sollemex.DXSound
{
    /// <summary>
    /// Fills in missing track lengths for a sound list. It is meant to run on a worker thread and
    /// invokes an optional callback when it is done.
    /// </summary>
    public class InitNaturalDurationsThread
    {
        private SoundList soundListObj;
        private SSUtils.DelegateNoParameters threadCompletedCallbackHandler;

        public SoundList SoundListObj
        {
            get { return soundListObj; }
            set { soundListObj = value; }
        }

        public SSUtils.DelegateNoParameters ThreadCompletedCallbackHandler
        {
            get { return threadCompletedCallbackHandler; }
            set { threadCompletedCallbackHandler = value; }
        }

        public InitNaturalDurationsThread()
        {
            threadCompletedCallbackHandler = null;
        }

        /// <summary>
        /// The callback runs on the thread that called Start. A handler that touches controls must
        /// marshal to the UI thread itself.
        /// </summary>
        public void Start()
        {
            SoundListInitNaturalDurations();

            if (threadCompletedCallbackHandler != null)
            {
                threadCompletedCallbackHandler();
            }
        }

        /// <summary>
        /// Should be run from a thread. Works from the end of list backwards, since script recording shows last first
        /// and it would be chosen first to init.
        /// </summary>
        private void SoundListInitNaturalDurations()
        {
            SoundItem si;
            // The count is read once. If items are removed while the loop runs, the index can go
            // out of range, and the catch below ends the pass early.
            int cnt = SoundListObj.soundItems.Count;

            try
            {
                // Any exception ends the whole pass. Items not yet reached keep a zero duration
                // until the next run.
                for (int i = cnt - 1; i > -1; i--)
                {
                    si = SoundListObj.soundItems[i];

                    // only items that do not have a duration yet and do have a sound file.
                    if ((si.NaturalDuration == SoundDXManager.ZeroTimeSpan) && (si.SoundFile != ""))
                    {
                        SoundDXManager.InitSoundFileNaturalDuration(si);
                    }
                }
            }
            catch (Exception)
            {
                // do nothing on exception such as trying to get the natural duration of a non-existant file as the
                // file path is changing during the thread becasue user not connected or some other reason
            }
        }

    }


}
