/*
 * Gives a read-only rich text box that opens a help page when a shader-assembly opcode in its text
 * is clicked. The constructor fills a table from opcode words to help topic pages, hooks the mouse
 * handlers and makes the box read-only. Mouse move and mouse up both call FindKeywordReference,
 * which widens a character index to the whole word around it and looks that word up in the table.
 * Mouse down stores the index that mouse up compares against. A left click that starts and ends on
 * the same character of a known word opens a .chm file whose path is built from a registry install
 * path and the current UI culture.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Pix
{
	public class HelpRichTextBox : RichTextBox
	{
		/// <summary>
		/// Keys are compared the way the default Hashtable compares strings, which is ordinal and
		/// case-sensitive, so "getBCF" in the text matches but "getbcf" does not.
		/// </summary>
		private System.Collections.Hashtable Opcodes;
		/// <summary>
		/// Character index under the pointer at the last mouse down; mouse up opens help only if it
		/// is still on this index, so a drag that selects text does not.
		/// </summary>
		private int MouseIndex;
		private System.Windows.Forms.Cursor SaveCursor;

		public HelpRichTextBox() : base ()
		{
			// Hashtable.Add throws ArgumentException on a key that is already present, so each
			// opcode may be listed only once here or construction fails.
			Opcodes = new System.Collections.Hashtable();

			// Each value is passed unchanged as the topic to Help.ShowHelp in
			// HelpRichTextBox_MouseUp, so it has to name a page inside the help file.
			Opcodes.Add("add", "microcode_alu_vector_add.htm");
			Opcodes.Add("adds", "microcode_alu_scalar_adds.htm");
			Opcodes.Add("adds_prev", "microcode_alu_scalar_adds_prev.htm");
			Opcodes.Add("addsc", "microcode_alu_scalar_addsc.htm");
			Opcodes.Add("alloc", "microcode_sq_alloc.htm");
			Opcodes.Add("call", "microcode_sq_call.htm");
			Opcodes.Add("ccall", "microcode_sq_ccall.htm");
			Opcodes.Add("cexec", "microcode_sq_cexec.htm");
			Opcodes.Add("cexece", "microcode_sq_cexece.htm");
			Opcodes.Add("cjmp", "microcode_sq_cjmp.htm");
			Opcodes.Add("cndeq", "microcode_alu_vector_cndeq.htm");
			Opcodes.Add("cndge", "microcode_alu_vector_cndge.htm");
			Opcodes.Add("cndgt", "microcode_alu_vector_cndgt.htm");
			Opcodes.Add("cnop", "microcode_sq_cnop.htm");
			Opcodes.Add("config", "microcode_directive_config.htm");
			Opcodes.Add("cos", "microcode_alu_scalar_cos.htm");
			Opcodes.Add("cube", "microcode_alu_vector_cube.htm");
			Opcodes.Add("dcl", "microcode_directive_dcl.htm");
			Opcodes.Add("def", "microcode_directive_def.htm");
			Opcodes.Add("defb", "microcode_directive_defb.htm");
			Opcodes.Add("defi", "microcode_directive_defi.htm");
			Opcodes.Add("dp2add", "microcode_alu_vector_dp2add.htm");
			Opcodes.Add("dp3", "microcode_alu_vector_dp3.htm");
			Opcodes.Add("dp4", "microcode_alu_vector_dp4.htm");
			Opcodes.Add("dst", "microcode_alu_vector_dst.htm");

			Opcodes.Add("endloop", "microcode_sq_endloop.htm");
			Opcodes.Add("exec", "microcode_sq_exec.htm");
			Opcodes.Add("exece", "microcode_sq_exece.htm");
			Opcodes.Add("exp", "microcode_alu_scalar_exp.htm");
			Opcodes.Add("floor", "microcode_alu_vector_floor.htm");
			Opcodes.Add("floors", "microcode_alu_scalar_floors.htm");
			Opcodes.Add("frc", "microcode_alu_vector_frc.htm");
			Opcodes.Add("frcs", "microcode_alu_scalar_frcs.htm");

			// The mixed-case keys must match the clicked text exactly, letter case included.
			Opcodes.Add("getBCF", "microcode_fetch_getBCF.htm");
			Opcodes.Add("getCompTexLOD", "microcode_fetch_getCompTexLOD.htm");
			Opcodes.Add("getGradients", "microcode_fetch_getGradients.htm");
			Opcodes.Add("getWeights", "microcode_fetch_getWeights.htm");

			Opcodes.Add("jmp", "microcode_sq_jmp.htm");
			Opcodes.Add("kill_eq", "microcode_alu_vector_kill_eq.htm");
			Opcodes.Add("kill_ge", "microcode_alu_vector_kill_ge.htm");
			Opcodes.Add("kill_gt", "microcode_alu_vector_kill_gt.htm");
			Opcodes.Add("kill_ne", "microcode_alu_vector_kill_ne.htm");
			Opcodes.Add("kills_eq", "microcode_alu_scalar_kills_eq.htm");
			Opcodes.Add("kills_ge", "microcode_alu_scalar_kills_ge.htm");
			Opcodes.Add("kills_gt", "microcode_alu_scalar_kills_gt.htm");
			Opcodes.Add("kills_ne", "microcode_alu_scalar_kills_ne.htm");
			Opcodes.Add("kills_one", "microcode_alu_scalar_kills_one.htm");
			Opcodes.Add("label", "microcode_sq_label.htm");
			Opcodes.Add("log", "microcode_alu_scalar_log.htm");
			Opcodes.Add("logc", "microcode_alu_scalar_logc.htm");
			Opcodes.Add("loop", "microcode_sq_loop.htm");
			Opcodes.Add("mad", "microcode_alu_vector_mad.htm");
			Opcodes.Add("max", "microcode_alu_vector_max.htm");
			Opcodes.Add("max4", "microcode_alu_vector_max4.htm");
			Opcodes.Add("maxa", "microcode_alu_vector_maxa.htm");
			Opcodes.Add("maxs", "microcode_alu_scalar_maxs.htm");
			Opcodes.Add("min", "microcode_alu_vector_min.htm");
			Opcodes.Add("mins", "microcode_alu_scalar_mins.htm");
			Opcodes.Add("mov", "microcode_alu_vector_mov.htm");
			Opcodes.Add("mova", "microcode_alu_vector_mova.htm");
			Opcodes.Add("movas", "microcode_alu_scalar_movas.htm");
			Opcodes.Add("movasf", "microcode_alu_scalar_movasf.htm");
			Opcodes.Add("movs", "microcode_alu_scalar_movs.htm");
			Opcodes.Add("mul", "microcode_alu_vector_mul.htm");
			Opcodes.Add("muls", "microcode_alu_scalar_muls.htm");
			Opcodes.Add("muls_prev", "microcode_alu_scalar_muls_prev.htm");
			Opcodes.Add("muls_prev2", "microcode_alu_scalar_muls_prev2.htm");
			Opcodes.Add("mulsc", "microcode_alu_scalar_mulsc.htm");

			Opcodes.Add("nop", "microcode_alu_vector_nop.htm");
			Opcodes.Add("nops", "microcode_alu_scalar_nops.htm");

			Opcodes.Add("rcp", "microcode_alu_scalar_rcp.htm");
			Opcodes.Add("rcpc", "microcode_alu_scalar_rcpc.htm");
			Opcodes.Add("rcpf", "microcode_alu_scalar_rcpf.htm");
			Opcodes.Add("ret", "microcode_sq_ret.htm");
			Opcodes.Add("retain_prev", "microcode_alu_scalar_retain_prev.htm");
			Opcodes.Add("rsq", "microcode_alu_scalar_rsq.htm");
			Opcodes.Add("rsqc", "microcode_alu_scalar_rsqc.htm");
			Opcodes.Add("rsqf", "microcode_alu_scalar_rsqf.htm");

			Opcodes.Add("seq", "microcode_alu_vector_seq.htm");
			Opcodes.Add("seqs", "microcode_alu_scalar_seqs.htm");
			Opcodes.Add("serialize", "microcode_serialize.htm");
			Opcodes.Add("setGradientH", "microcode_fetch_setGradientH.htm");
			Opcodes.Add("setGradientV", "microcode_fetch_setGradientV.htm");
			Opcodes.Add("setTexLOD", "microcode_fetch_setTexLOD.htm");
			Opcodes.Add("setp_clr", "microcode_alu_scalar_setp_clr.htm");
			Opcodes.Add("setp_eq", "microcode_alu_scalar_setp_eq.htm");
			Opcodes.Add("setp_eq_push", "microcode_alu_vector_setp_eq_push.htm");
			Opcodes.Add("setp_ge", "microcode_alu_scalar_setp_ge.htm");
			Opcodes.Add("setp_ge_push", "microcode_alu_vector_setp_ge_push.htm");
			Opcodes.Add("setp_gt", "microcode_alu_scalar_setp_gt.htm");
			Opcodes.Add("setp_gt_push", "microcode_alu_vector_setp_gt_push.htm");
			Opcodes.Add("setp_inv", "microcode_alu_scalar_setp_inv.htm");
			Opcodes.Add("setp_ne", "microcode_alu_scalar_setp_ne.htm");
			Opcodes.Add("setp_ne_push", "microcode_alu_vector_setp_ne_push.htm");
			Opcodes.Add("setp_pop", "microcode_alu_scalar_setp_pop.htm");
			Opcodes.Add("setp_rstr", "microcode_alu_scalar_setp_rstr.htm");
			Opcodes.Add("sge", "microcode_alu_vector_sge.htm");
			Opcodes.Add("sges", "microcode_alu_scalar_sges.htm");
			Opcodes.Add("sgt", "microcode_alu_vector_sgt.htm");
			Opcodes.Add("sgts", "microcode_alu_scalar_sgts.htm");
			Opcodes.Add("sin", "microcode_alu_scalar_sin.htm");
			Opcodes.Add("sne", "microcode_alu_vector_sne.htm");
			Opcodes.Add("snes", "microcode_alu_scalar_snes.htm");
			Opcodes.Add("sqrt", "microcode_alu_scalar_sqrt.htm");
			Opcodes.Add("subs", "microcode_alu_scalar_subs.htm");
			Opcodes.Add("subs_prev", "microcode_alu_scalar_subs_prev.htm");
			Opcodes.Add("subsc", "microcode_alu_scalar_subsc.htm");

			Opcodes.Add("tfetch1D", "microcode_fetch_tfetch1D.htm");
			Opcodes.Add("tfetch2D", "microcode_fetch_tfetch2D.htm");
			Opcodes.Add("tfetch3D", "microcode_fetch_tfetch3D.htm");
			Opcodes.Add("tfetchCube", "microcode_fetch_tfetchCube.htm");
			Opcodes.Add("trunc", "microcode_alu_vector_trunc.htm");
			Opcodes.Add("truncs", "microcode_alu_scalar_truncs.htm");

			Opcodes.Add("vfetch", "microcode_fetch_vfetch.htm");
			Opcodes.Add("vfetche", "microcode_sq_vfetche.htm");
			Opcodes.Add("vfetch_full", "microcode_fetch_vfetch_full.htm");
			Opcodes.Add("vfetch_mini", "microcode_fetch_vfetch_mini.htm");
			
			// These handlers are attached once, here, and every one of them depends on the Opcodes
			// table filled above.
			this.MouseDown += new MouseEventHandler(HelpRichTextBox_MouseDown);
			this.MouseUp += new MouseEventHandler(HelpRichTextBox_MouseUp);
			this.MouseMove += new MouseEventHandler(HelpRichTextBox_MouseMove);

			// Setting ReadOnly stops the user from editing the text, so clicks only place the
			// caret and can be used as lookups.
			ReadOnly = true;
		}

		/// <summary>
		/// Letters, digits and underscore count as word characters, so "kill_eq" stays one word
		/// while "r1.x" is split at the dot.
		/// </summary>
		private bool IsOpcodeChar(char c)
		{
			return (Char.IsLetterOrDigit(c) || c == '_');
		}

		/// <summary>
		/// Returns the help topic for the opcode word that covers Index, or an empty string, never
		/// null. Both mouse handlers test the result's Length.
		/// </summary>
		public string FindKeywordReference(int Index)
		{
			// An index at or past the end of the text, and any index into empty text, returns at
			// once; so does an index on a space or a comma.
			if(Index >= Text.Length || !IsOpcodeChar(Text[Index]))
				return string.Empty;

			int Start;
			int End;

			// Walks left until the character before Start is not a word character or Start reaches
			// 0. For "  mul r1" and Index 3 ('u'), Start stops at 2 because Text[1] is a space.
			for (Start = Index; Start > 0; Start--)
				if(!IsOpcodeChar(Text[Start-1])) break;

			// End is exclusive and stops at the first non-word character or the text length. In
			// the same example it starts at 4 ('l') and stops at 5, the space.
			for (End = Index + 1; End < Text.Length; End++)
				if(!IsOpcodeChar(Text[End])) break;

			// Only the whole word is looked up, so the "mul" inside "muls" does not match "mul".
			// The example gives Substring(2, 3) = "mul".
			string Keyword = Text.Substring(Start, End - Start);

			// The Hashtable indexer returns null for a key it lacks rather than throwing, and the
			// null check turns that into an empty string.
			string Topic = (string)Opcodes[Keyword];
			if(null == Topic)
				return string.Empty;

			return Topic;
		}

		/// <summary>
		/// Records where the press happened, for comparison in HelpRichTextBox_MouseUp.
		/// </summary>
		private void HelpRichTextBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			MouseIndex = GetCharIndexFromPosition(new System.Drawing.Point(e.X, e.Y));
		}

		private void HelpRichTextBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int Index = GetCharIndexFromPosition(new System.Drawing.Point(e.X, e.Y));

			// Right-button releases, and presses and releases on different characters, do nothing.
			if (e.Button == MouseButtons.Left && Index == MouseIndex)
			{
				string Keyword = FindKeywordReference(Index);
				if (Keyword.Length > 0)
				{
					// If the SDK key is absent from HKEY_LOCAL_MACHINE, the click does nothing.
					// Otherwise the path is InstallPath + "\doc\" + the UI culture's LCID + the
					// .chm name, so en-US (LCID 1033) reads the 1033 folder.
					RegistryKey Key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Xbox\\2.0\\sdk");					
					if (Key != null)
						Help.ShowHelp(this, 
								  (string)Key.GetValue("InstallPath", "") + "\\doc\\" + Thread.CurrentThread.CurrentUICulture.LCID.ToString() + "\\Xbox360SDK.chm",
								  HelpNavigator.Topic,
								  (string)Keyword);
				}
			}
		}

		/// <summary>
		/// Runs the same word lookup on every move, so the cursor shows whether a release at this
		/// spot would open help.
		/// </summary>
		private void HelpRichTextBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int Index = GetCharIndexFromPosition(new System.Drawing.Point(e.X, e.Y));

			if(FindKeywordReference(Index).Length > 0)
			{
				// The hand cursor marks a word that has a help topic.
				SaveCursor = Cursor;
				Cursor = Cursors.Hand;
			}
			else
			{
				// The cursor is only reassigned when it differs from the I-beam, so ordinary moves
				// over plain text don't set Cursor each time.
				if(Cursor != Cursors.IBeam)
					Cursor = Cursors.IBeam;
			}
		}
	}
}
