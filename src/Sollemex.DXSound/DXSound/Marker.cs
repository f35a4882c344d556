/*
 * Describes one marker on a sound's timeline: a type code (start, end, fade in, fade out), a
 * position At, a target volume and speed for fades, and an Apply flag. At is measured in the same
 * units as SoundItem.BufferSize, which is milliseconds. Markers sort by At through CompareTo. The
 * static helpers deep-copy lists, clamp positions, and build new markers with defaults for each
 * type. They can also fetch a template by copying the first matching marker of the manager's
 * default sound item.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Sollemex.Utils;
using Sollemex.DXSoundBase;

namespace Sollemex.DXSound 
{
    [Serializable]
	public class Marker : IComparable
	{
        /// <summary>
        /// Type codes are also indexes into markerTypeName, so a new type needs a matching name
        /// entry at the same position.
        /// </summary>
        public const int NO_MARK = 0;
        public const int START_AT = 1;
        public const int END_AT = 2;
        public const int FADE_IN = 3;
        public const int FADE_OUT = 4;
        private const int NOT_FOUND = -1;
		int markerType;
		int at;
        /// <summary>
        /// Starts at the manager's top volume, so a fade marker whose Volume is never set targets
        /// full volume.
        /// </summary>
        int volume = SoundDXManager.VolumeHighEnd;
        int speed = 10;
        bool apply;

        public Marker()
		{
		}

        #region Properties
        public int Volume
        {
            get
            {
                return volume;
            }
            set
            {
                volume = value;
            }
        }

        public int Speed
        {
            get
            {
                return speed;
            }
            set
            {
                speed = value;
            }
        }

        public int MarkerType
		{
			get
			{
				return markerType;
			}
			set
			{
				markerType = value;
			}
		}

		public int At
		{
			get
			{
				return at;
			}
			set
			{
				at = value;
			}
		}

		public bool Apply
		{
			get
			{
				return apply;
			}
			set
			{
				apply = value;
			}
		}
        #endregion Properties

        #region Clone Support

        /// <summary>
        /// MemberwiseClone gives an independent copy here because every field is a value type (ints
        /// and a bool).
        /// </summary>
        public object Clone()
		{
            return (Marker)this.MemberwiseClone();
		}

        #endregion

        #region CompareTo

        /// <summary>
        /// Orders only by At, so List.Sort puts markers in timeline order, and markers of different
        /// types at the same position compare equal. The cast throws if obj is not a Marker.
        /// </summary>
        public int CompareTo(object obj)
        {
            Marker m = (Marker)obj;
            if (this.At < m.At)
                return -1;
            else if (this.At > m.At)
                return 1;
            else
                return 0;
        }

        #endregion

        #region Utilities
		public override string ToString()
		{
			string info = " +Enabled";
			if (!apply)
			{
				info = " -Disabled";
			}
			// markerType indexes markerTypeName directly, so a type outside 0 to 4 throws here.
			string mInfo = markerTypeName[markerType] + " Pos=" + this.At.ToString();
            if ((markerType == FADE_IN) | (markerType == FADE_OUT))
			{
				// Volume is shown divided by 10 with integer division, so Volume 855 prints as
				// "Vol=85%".
				mInfo = mInfo + " Vol=" +  (this.Volume/10).ToString() + "% Spd=" + this.Speed.ToString();
			}
			mInfo = mInfo + info;
			return mInfo;
		}


        /// <summary>
        /// Every entry is copied with Clone, so editing the returned markers leaves the source
        /// list's markers unchanged.
        /// </summary>
        public static List<Marker> CloneMarkerList(List<Marker> markerList)
        {
            List<Marker> clone = new List<Marker>();

            foreach (Marker m in markerList)
            {
                clone.Add((Marker)m.Clone());
            }
            return clone;
        }



        /// <summary>
        /// Only lowers positions past maxPosition; smaller values, including negatives, are kept.
        /// With maxPosition 5000, At 7200 becomes 5000 and At 300 stays 300.
        /// </summary>
        public static void TrimPositionValuesToBounds(List<Marker> markerList, int maxPosition)
        {
            foreach (Marker m in markerList)
            {
                m.At = Math.Min(m.At, maxPosition);
            }
        }

        /// <summary>
        /// Start and end markers come out disabled and fade markers enabled. An unknown code leaves
        /// a NO_MARK (0) marker, disabled, with default volume and speed.
        /// </summary>
        public static Marker FadeMarkerFactoryGetNew(int fadeMarkerType)
        {
            Marker m = new Marker();
            switch (fadeMarkerType)
            {
                case Marker.START_AT:
                    m.markerType = Marker.START_AT;
                    m.apply = false;
                    break;
                case Marker.END_AT:
                    m.markerType = Marker.END_AT;
                    m.apply = false;
                    break;
                case Marker.FADE_IN:
                    m.markerType = Marker.FADE_IN;
                    m.apply = true;
                    break;
                case Marker.FADE_OUT:
                    m.markerType = Marker.FADE_OUT;
                    m.Volume = SoundDXManager.VolumeHighEnd;
                    m.apply = true;
                    break;
            }

            return m;
        }


        /// <summary>
        /// Returns a copy of the default sound item's first marker of this type, so the caller can
        /// edit it without altering the default. When there is none, a new factory marker is
        /// returned.
        /// </summary>
        public static Marker FirstFadeMarkerCloneOrNewFactoryGet(int fadeMarkerType)
        {
            Marker m;
            m = FindFirstFadeMarker(fadeMarkerType, SoundDXManager.DefaultSoundItem.Markers);

            if (m == null)
            {
                m = FadeMarkerFactoryGetNew(fadeMarkerType);
            }
            else
            {
                m = (Marker)m.Clone();
            }

            return m;
        }

        /// <summary>
        /// Linear scan returning the first marker of the type in list order, or null when none
        /// matches. The list must not be null.
        /// </summary>
        public static Marker FindFirstFadeMarker(int fadeMarkerType, List<Marker> markerList)
        {
            Marker result = null;
            foreach (Marker m in markerList)
            {
                if (m.MarkerType == fadeMarkerType)
                {
                    result = m;
                    break;
                }
            }
            return result;
        }

        public static string[] markerTypeName = 
            new string[] {  "Null Marker", "Start At", "End At", "Fade In At", "Fade Out At",};
        #endregion Utilities

    } // end class

} // end namespace
