/*
 * Describes one button of a player control container through a DispAttrs object; Name and Text
 * both read and write buttonAttrs.Text, and the constructor gives the attributes a generated name
 * and the control a standard second id.
 */
using System;
using System.Text;
using System.Xml.Serialization;

using Sollemex.Utils;
using Sollemex.UtilsBase;
using Sollemex.UILib;

namespace Sollemex.DXSound
{
	//
	// PlayerCtrl -
	// Item to describe a button of the player control container.
	//
	[Serializable()]
	public class PlayerCtrl : ICloneable, IIdentify
	{
		static int newCounter = 0;
		int id;
		int id2;
		int cmdType;

		public DispAttrs buttonAttrs = new DispAttrs();

		static public int NewCounter
		{
			set { newCounter = value; }
			// Reading increments first, so from 0 the first new control is named "Button1", and
			// setting n makes the next name end in n+1.
			get { newCounter++; return newCounter; }
		}

		public PlayerCtrl()
		{
			buttonAttrs.Name =  "Button" + NewCounter;
			Id2 = SSUtils.GetStandardIdInt();
		}

		public int Id
		{
			set { id = value; }
			get { return id; }
		}

		public int Id2
		{
			set { id2 = value; }
			get { return id2; }
		}

		public String Text
		{
			set { Name = value; }
			get { return Name; }
		}

		public String Name
		{
			set { buttonAttrs.Text = value; }
			get { return buttonAttrs.Text; }
		}

		public object Clone()
		{
			// Create the new object.
			PlayerCtrl playerCtrlCopy = (PlayerCtrl)this.MemberwiseClone();
			// Copies buttonAttrs so the clone's display settings are not shared.
			playerCtrlCopy.buttonAttrs = (DispAttrs)buttonAttrs.Clone();
			return playerCtrlCopy;
		}

		public override String ToString()
		{
			return this.buttonAttrs.Text;
		}

		public static string GetDescription(PlayerCtrl aTypeObj, int numberOfTabs)
		{
			Type type = aTypeObj.GetType();

			return SSUtils.GetPropertyNamesValuesFromObject(type, aTypeObj, numberOfTabs).ToString();
		}
	}
}
