/*
 * A contract for painting a background into a rectangle, with an event that signals the background
 * was invalidated.
 */
using System;


namespace Renvaren.Drawing
{

	public interface IDrawBackground
	{
		void DrawBackground(System.Drawing.Graphics gr, System.Drawing.Rectangle rect);
		event EventHandler BackgroundInvalidated;
	}

}
