/*
 * Shows and edits one GPU's overclock settings (core and memory clock, voltage, state, plus fan)
 * as a collapsible row, keeping the AmdOverClock passed in up to date as boxes change. The
 * constructor fills the boxes through SetValue and, only when hosted by a form, wires the
 * ValueChanged handlers afterwards, so the initial load does not write back. Each handler stores
 * its box into OC and, when this row is the form's current one and "adjust together" is checked,
 * pushes the value into every sibling row. The form's crrTabIndex and crrControl are shared state
 * that steers focus and that broadcast.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Bribevan;

namespace sellavio.Tools
{
	public partial class AmdOverclockControl : UserControl
	{
		public AmdOverclockControl(SingleOverclockForm form, string text, double hash, string temp, AmdOverClock oc)
		{
			if (oc is null)
			{
				throw new ArgumentNullException(nameof(oc));
			}

			InitializeComponent();

			this.parent = form;
			this.text = string.Format("{0} {1}M {2}℃", text, hash, temp);

			this.Title.Text = "＞ " + this.text;

			// Red marks a card with no hash rate or unknown memory; blue marks one with empty
			// settings. Red wins when both hold.
			if (hash < 1 || text.Contains("Unknown Memory"))
			{
				this.Title.ForeColor = System.Drawing.Color.Red;
			}
			else if (oc.IsEmpty())
			{
				this.Title.ForeColor = System.Drawing.Color.Blue;
			}

			this.OC = oc;

			this.SetValue(this.OC);

			// With no form the control stands alone: no title, no copy list, and no ValueChanged
			// handlers, so edits do not reach OC.
			if (form == null)
			{
				this.Width = 350;
				this.Title.Visible = false;
				this.ReadOther.Visible = false;
				this.ReadOtherLabel.Visible = false;
			}
			else
			{
				// TabIndex doubles as the row's identity; the handlers compare it with
				// parent.crrControl.
				this.TabIndex = this.OC.GpuID;
				this.Dock = DockStyle.Top;

				// The -1 entry is a placeholder. For three rows and GpuID 1 the list is
				// placeholder, GPU0, GPU2.
				List<NameId> data = new List<NameId>() { new NameId("请选择", -1) };

				for (int i = 0; i < parent?.AmdOverClockControls?.Length; i++)
				{
					if (i != this.OC.GpuID)
					{
						data.Add(new NameId($"GPU{i}", i));
					}
				}

				this.ReadOther.DataSource = data;

				this.CoreClock.ValueChanged += CoreClock_ValueChanged;
				this.CoreVddc.ValueChanged += CoreVddc_ValueChanged;
				this.CoreState.ValueChanged += CoreState_ValueChanged;

				this.MemState.ValueChanged += MemState_ValueChanged;
				this.MemVddc.ValueChanged += MemVddc_ValueChanged;
				this.MemClock.ValueChanged += MemClock_ValueChanged;

				this.Fan.ValueChanged += Fan_ValueChanged;
			}
		}

		private readonly string text;
		private readonly SingleOverclockForm parent;

		public AmdOverClock OC { get; }

		/// <summary>
		/// Empty or unparsable strings become -1, which each box's Minimum allows. Any value
		/// outside a box's range makes the Value setter throw.
		/// </summary>
		public void SetValue(AmdOverClock oc)
		{
			this.CoreClock.Value = StringHelper.ToInt32(oc.CORE_CLOCK, -1);
			this.CoreVddc.Value = StringHelper.ToInt32(oc.CORE_VDDC, -1);
			this.CoreState.Value = StringHelper.ToInt32(oc.CORE_STATE, -1);
			this.MemClock.Value = StringHelper.ToInt32(oc.MEM_CLOCK, -1);
			this.MemVddc.Value = StringHelper.ToInt32(oc.MEM_VDDC, -1);
			this.MemState.Value = StringHelper.ToInt32(oc.MEM_STATE, -1);
			this.Fan.Value = StringHelper.ToInt32(oc.FAN, -1);
		}

		/// <summary>
		/// Reopening a panel focuses the box whose TabIndex matches the last one entered in any
		/// row, so the same column stays active across GPUs. It falls back to MemClock.
		/// </summary>
		public void Switch()
		{
			this.panel.Visible = !this.panel.Visible;

			this.Title.Text = (this.panel.Visible ? "∨" : "＞") + " " + this.text;

			if (this.panel.Visible)
			{
				Control control = this.MemClock;

				if (this.parent?.crrTabIndex > 0)
				{
					foreach (Control ctrl in this.panel.Controls)
					{
						if (ctrl is NumericUpDown nud && nud.TabIndex == this.parent.crrTabIndex)
						{
							control = nud;
							break;
						}
					}
				}

				control.Focus();
			}
		}

		private void GpuButton_Click(object sender, EventArgs e)
		{
			this.Switch();
		}

		/// <summary>
		/// A negative value is stored as an empty string, undoing SetValue's -1. Sibling rows fire
		/// this handler too, but their TabIndex differs from crrControl, so they store the value
		/// without broadcasting again. The other six handlers follow the same pattern.
		/// </summary>
		private void CoreClock_ValueChanged(object sender, EventArgs e)
		{
			this.OC.CORE_CLOCK = this.CoreClock.Value < 0 ? string.Empty : this.CoreClock.Value.ToString();
			if (this.parent?.crrControl == this.TabIndex && this.parent.AdjustTogether.Checked)
			{
				foreach (AmdOverclockControl ctrl in this.parent.AmdOverClockControls)
				{
					if (ctrl != this)
					{
						ctrl.CoreClock.Value = this.CoreClock.Value;
					}
				}
			}
		}

		private void CoreVddc_ValueChanged(object sender, EventArgs e)
		{
			this.OC.CORE_VDDC = this.CoreVddc.Value < 0 ? string.Empty : this.CoreVddc.Value.ToString();
			if (this.parent?.crrControl == this.TabIndex && this.parent.AdjustTogether.Checked)
			{
				foreach (AmdOverclockControl ctrl in this.parent.AmdOverClockControls)
				{
					if (ctrl != this)
					{
						ctrl.CoreVddc.Value = this.CoreVddc.Value;
					}
				}
			}
		}

		private void CoreState_ValueChanged(object sender, EventArgs e)
		{
			this.OC.CORE_STATE = this.CoreState.Value < 0 ? string.Empty : this.CoreState.Value.ToString();
			if (this.parent?.crrControl == this.TabIndex && this.parent.AdjustTogether.Checked)
			{
				foreach (AmdOverclockControl ctrl in this.parent.AmdOverClockControls)
				{
					if (ctrl != this)
					{
						ctrl.CoreState.Value = this.CoreState.Value;
					}
				}
			}
		}

		private void MemClock_ValueChanged(object sender, EventArgs e)
		{
			this.OC.MEM_CLOCK = this.MemClock.Value < 0 ? string.Empty : this.MemClock.Value.ToString();
			if (this.parent?.crrControl == this.TabIndex && this.parent.AdjustTogether.Checked)
			{
				foreach (AmdOverclockControl ctrl in this.parent.AmdOverClockControls)
				{
					if (ctrl != this)
					{
						ctrl.MemClock.Value = this.MemClock.Value;
					}
				}
			}
		}

		private void MemVddc_ValueChanged(object sender, EventArgs e)
		{
			this.OC.MEM_VDDC = this.MemVddc.Value < 0 ? string.Empty : this.MemVddc.Value.ToString();
			if (this.parent?.crrControl == this.TabIndex && this.parent.AdjustTogether.Checked)
			{
				foreach (AmdOverclockControl ctrl in this.parent.AmdOverClockControls)
				{
					if (ctrl != this)
					{
						ctrl.MemVddc.Value = this.MemVddc.Value;
					}
				}
			}
		}

		private void MemState_ValueChanged(object sender, EventArgs e)
		{
			this.OC.MEM_STATE = this.MemState.Value < 0 ? string.Empty : this.MemState.Value.ToString();
			if (this.parent?.crrControl == this.TabIndex && this.parent.AdjustTogether.Checked)
			{
				foreach (AmdOverclockControl ctrl in this.parent.AmdOverClockControls)
				{
					if (ctrl != this)
					{
						ctrl.MemState.Value = this.MemState.Value;
					}
				}
			}
		}

		private void Fan_ValueChanged(object sender, EventArgs e)
		{
			this.OC.FAN = this.Fan.Value < 0 ? string.Empty : this.Fan.Value.ToString();
			if (this.parent?.crrControl == this.TabIndex && this.parent.AdjustTogether.Checked)
			{
				foreach (AmdOverclockControl ctrl in this.parent.AmdOverClockControls)
				{
					if (ctrl != this)
					{
						ctrl.Fan.Value = this.Fan.Value;
					}
				}
			}
		}

		private void ReadOther_SelectionChangeCommitted(object sender, EventArgs e)
		{
			int id = ((NameId)this.ReadOther.SelectedItem).Id;

			if (id >= 0)
			{
				// The list is reset to the placeholder first so it shows no selection after the
				// copy. SetValue then fires this row's ValueChanged handlers, which write the
				// copied values into OC and may broadcast them.
				this.ReadOther.SelectedIndex = 0;

				this.SetValue(this.parent.AmdOverClockControls[id].OC);
			}
		}

		private void Value_Enter(object sender, EventArgs e)
		{
			if (sender is NumericUpDown nud)
			{
				// Selecting the first nine characters highlights the whole number, so typing
				// replaces it.
				nud.Select(0, 9);
				if (this.parent != null)
				{
					// Remembering the column lets Switch restore focus to it in whichever row
					// opens next.
					this.parent.crrTabIndex = nud.TabIndex;
				}
			}
		}

		private void Value_KeyDown(object sender, KeyEventArgs e)
		{
			if (sender is NumericUpDown nud)
			{
				// W and S step the box up and down. Suppressing the key press keeps the letter out
				// of the text.
				if (e.KeyCode == Keys.W)
				{
					nud.UpButton();
					e.SuppressKeyPress = true;
				}
				else if (e.KeyCode == Keys.S)
				{
					nud.DownButton();
					e.SuppressKeyPress = true;
				}
				else if (e.KeyCode == Keys.Q)
				{
					bool found = false;
					foreach (AmdOverclockControl ctrl in this.parent?.AmdOverClockControls ?? new AmdOverclockControl[0])
					{
						if (found)
						{
							ctrl.Title.PerformClick();
							break;
						}

						if (ctrl == this)
						{
							found = true;
						}
					}

					e.SuppressKeyPress = true;
				}
			}
		}
	}
}
