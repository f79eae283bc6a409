/*
 * Axis-aligned rectangle stored as a lower-left corner plus width and height, with y growing
 * upward, so Top and Ury are y + height and Bottom is y. Being a struct, Inset and NewHeight
 * return changed copies and leave the original as it was.
 */
namespace TELTALIA
{
	public struct BoundingBox
	{
		// the lower left corner
		public float x;
		public float y;

		// size width and height
		public float width;
		public float height;

		public float Llx
		{
			get
			{
				return this.x;
			}
		}

		public float Lly
		{
			get
			{
				return this.y;
			}
		}

		public float Urx
		{
			get
			{
				return this.x + this.width;
			}
		}

		public float Ury
		{
			get
			{
				return this.y + this.height;
			}
		}

		public float Left
		{
			get
			{
				return this.x;
			}
		}

		public float Right
		{
			get
			{
				return this.x + this.width;
			}
		}

		public float Top
		{
			get
			{
				return this.y + this.height;
			}
		}

		public float Bottom
		{
			get
			{
				return this.y;
			}
		}

		public float X
		{
			get
			{
				return this.x;
			}
			set
			{
				this.x = value;
			}
		}

		public float Y
		{
			get
			{
				return this.y;
			}
			set
			{
				this.y = value;
			}
		}

		public float Width
		{
			get
			{
				return this.width;
			}
			set
			{
				this.width = value;
			}
		}

		public float Height
		{
			get
			{
				return this.height;
			}
			set
			{
				this.height = value;
			}
		}

		public BoundingBox(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Moves every edge inward by f. For example, (0, 0, 10, 6).Inset(1) gives (1, 1, 8, 4). A
		/// negative f grows the box, and f above half the width or height yields a negative size.
		/// </summary>
		public BoundingBox Inset(float f)
		{
			BoundingBox result;
			result.x = this.x + f;
			result.y = this.y + f;
			result.width = this.width - 2f * f;
			result.height = this.height - 2f * f;
			return result;
		}

		/// <summary>
		/// Keeps the lower-left corner, so only the top edge moves.
		/// </summary>
		public BoundingBox NewHeight(float height)
		{
			BoundingBox result;
			result.x = this.x;
			result.y = this.y;
			result.width = this.width;
			result.height = height;
			return result;
		}
	}
}
