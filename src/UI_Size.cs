/*
 * A serializable integer rectangle (x, y, w, h), filled by its constructor.
 */
using UnityEngine;

[System.Serializable]
public class UI_Size {
		public int x;
		public int y;
		public int w;
		public int h;
		
		public UI_Size(int _x, int _y, int _w, int _h)
		{
			this.x = _x;
			this.y = _y;
			this.w = _w;
			this.h = _h;
		}
}
