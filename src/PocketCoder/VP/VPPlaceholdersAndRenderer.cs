/*
 * Declares placeholder kinds and, in the graphics namespace, a renderer contract for submitting,
 * cancelling, painting and resizing components.
 */
using System;
using PocketCoder.VP.VPTranslation;
using PocketCoder.VP.VPLogics;

namespace PocketCoder.VP
{
	public enum VPPlaceholders
	{
		BLOCK,
		EXPRESSION,
		ABSTRACT,
		BOOLEAN,
		NUMBER,
		INTEGER,
		STRING,
		ARRAY,
		WRAPPER,
		VARIABLE
	};
}

namespace PocketCoder.VP.VPGraphics
{
	/// <summary>
	/// Basic interface for all components.
	/// </summary>
	public interface IVPRenderer
	{
		void Submit(VPComponent client);
		void Cancel(VPComponent client);
		/// <summary>
		/// Matches the PaintEventHandler signature, so it can be subscribed to a control's Paint
		/// event.
		/// </summary>
		void PaintClient(object sender, System.Windows.Forms.PaintEventArgs e);
		void ResizeClient(object sender, EventArgs e);
	}
}
