/*
 * A dialog for choosing the channel count, bit depth and sample rate of a WaveFormatDef. The
 * constructor fills three combo boxes from SoundDXManager's name arrays and selects the entries
 * that match the format passed in. Each selection handler writes the entry at the same index of
 * the matching value array into the edited object, which ResultWaveFormatDef returns. Each name
 * array must therefore have the same order and length as its value array.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Sollemex.UILib;
using Sollemex.DXSoundBase;
using Sollemex.UtilsBase;

namespace Sollemex.DXSound
{
  public class WaveFormatEditor : OKCancelDialog
  {
    private WaveFormatDef waveFormat;

    private IContainer components;
    private Panel panel1;
    private Label label3;
    private ComboBox cmBoxSampleRate;
    private Label label2;
    private ComboBox cmBoxBitDepth;
    private Label label1;
    private ComboBox cmBoxChannels;
    private Label label4;

    public WaveFormatDef ResultWaveFormatDef
    {
      get { return waveFormat; }
    }

    public WaveFormatEditor(WaveFormatDef waveFormatDefIn)
    {
      InitializeComponent();

      // A null argument starts from a default WaveFormatDef. Otherwise the handlers write to the
      // object that Clone() returned, not to the argument itself.
      if (waveFormatDefIn == null)
        waveFormat = new WaveFormatDef();
      else
        waveFormat = (WaveFormatDef)waveFormatDefIn.Clone();

      foreach (string name in SoundDXManager.channelsNames)
      {
        cmBoxChannels.Items.Add(name);
      }

      foreach (string name in SoundDXManager.bitDepthNames)
      {
        cmBoxBitDepth.Items.Add(name);
      }

      foreach (string name in SoundDXManager.sampleRateNames)
      {
        cmBoxSampleRate.Items.Add(name);
      }

      // Setting SelectedIndex here fires the handlers, so the edited object takes its values from
      // the value arrays. A channel count of 1 selects the first entry, and 2 selects the second.
      cmBoxChannels.SelectedIndex = waveFormat.Channels - 1;

      int matchIndex;

      matchIndex = SSUtils.FindIntMatch(SoundDXManager.bitDepthValues, waveFormat.BitDepth);
      // A result of -1 means the value is not listed. Bit depth then falls back to entry 1 and
      // sample rate to entry 3, and the handlers overwrite the edited format with
      // bitDepthValues[1] or sampleRateValues[3].
      if (matchIndex == -1)
        matchIndex = 1;
      cmBoxBitDepth.SelectedIndex = matchIndex;

      matchIndex = SSUtils.FindIntMatch(SoundDXManager.sampleRateValues, waveFormat.SampleRate);
      if (matchIndex == -1)
        matchIndex = 3;
      cmBoxSampleRate.SelectedIndex = matchIndex;
    }

    private void cmBoxChannels_SelectedIndexChanged(object sender, EventArgs e)
    {
      int index = cmBoxChannels.SelectedIndex;
      waveFormat.Channels = SoundDXManager.channelsValues[index];
    }

    private void cmBoxBitDepth_SelectedIndexChanged(object sender, EventArgs e)
    {
      int index = cmBoxBitDepth.SelectedIndex;
      waveFormat.BitDepth = SoundDXManager.bitDepthValues[index];
    }

    private void cmBoxSampleRate_SelectedIndexChanged(object sender, EventArgs e)
    {
      int index = cmBoxSampleRate.SelectedIndex;
      waveFormat.SampleRate = SoundDXManager.sampleRateValues[index];
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.panel1 = new Panel();
      this.cmBoxChannels = new ComboBox();
      this.label1 = new Label();
      this.label2 = new Label();
      this.cmBoxBitDepth = new ComboBox();
      this.label3 = new Label();
      this.cmBoxSampleRate = new ComboBox();
      this.label4 = new Label();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      //
      // panel1
      //
      this.panel1.Controls.Add(this.label4);
      this.panel1.Controls.Add(this.label3);
      this.panel1.Controls.Add(this.cmBoxSampleRate);
      this.panel1.Controls.Add(this.label2);
      this.panel1.Controls.Add(this.cmBoxBitDepth);
      this.panel1.Controls.Add(this.label1);
      this.panel1.Controls.Add(this.cmBoxChannels);
      this.panel1.Location = new Point(8, 30);
      this.panel1.Name = "panel1";
      this.panel1.Size = new Size(285, 106);
      this.panel1.TabIndex = 1;
      //
      // cmBoxChannels
      //
      this.cmBoxChannels.FormattingEnabled = true;
      this.cmBoxChannels.Location = new Point(8, 8);
      this.cmBoxChannels.Name = "cmBoxChannels";
      this.cmBoxChannels.Size = new Size(146, 21);
      this.cmBoxChannels.TabIndex = 0;
      this.cmBoxChannels.SelectedIndexChanged += new EventHandler(this.cmBoxChannels_SelectedIndexChanged);
      //
      // label1
      //
      this.label1.AutoSize = true;
      this.label1.Location = new Point(162, 11);
      this.label1.Name = "label1";
      this.label1.Size = new Size(51, 13);
      this.label1.TabIndex = 1;
      this.label1.Text = "Channels";
      //
      // label2
      //
      this.label2.AutoSize = true;
      this.label2.Location = new Point(162, 43);
      this.label2.Name = "label2";
      this.label2.Size = new Size(51, 13);
      this.label2.TabIndex = 3;
      this.label2.Text = "Bit Depth";
      //
      // cmBoxBitDepth
      //
      this.cmBoxBitDepth.FormattingEnabled = true;
      this.cmBoxBitDepth.Location = new Point(8, 40);
      this.cmBoxBitDepth.Name = "cmBoxBitDepth";
      this.cmBoxBitDepth.Size = new Size(146, 21);
      this.cmBoxBitDepth.TabIndex = 2;
      this.cmBoxBitDepth.SelectedIndexChanged += new EventHandler(this.cmBoxBitDepth_SelectedIndexChanged);
      //
      // label3
      //
      this.label3.AutoSize = true;
      this.label3.Location = new Point(162, 75);
      this.label3.Name = "label3";
      this.label3.Size = new Size(104, 13);
      this.label3.TabIndex = 5;
      this.label3.Text = "Sample Rate Quality";
      //
      // cmBoxSampleRate
      //
      this.cmBoxSampleRate.FormattingEnabled = true;
      this.cmBoxSampleRate.Location = new Point(8, 72);
      this.cmBoxSampleRate.Name = "cmBoxSampleRate";
      this.cmBoxSampleRate.Size = new Size(146, 21);
      this.cmBoxSampleRate.TabIndex = 4;
      this.cmBoxSampleRate.SelectedIndexChanged += new EventHandler(this.cmBoxSampleRate_SelectedIndexChanged);
      //
      // label4
      //
      this.label4.Image = Sollemex.DXSound.Properties.Resources.Waveform5_16;
      this.label4.Location = new Point(248, 11);
      this.label4.Name = "label4";
      this.label4.Size = new Size(18, 18);
      this.label4.TabIndex = 6;
      //
      // WaveFormatEditor
      //
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.ClientSize = new Size(305, 179);
      this.Controls.Add(this.panel1);
      this.DescriptionVisible = true;
      this.MaximumSize = new Size(321, 214);
      this.MinimumSize = new Size(321, 214);
      this.Name = "WaveFormatEditor";
      this.Text = "Wave Format Editor";
      this.Title = "Wave Format Editor";
      this.Controls.SetChildIndex(this.panel1, 0);
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
