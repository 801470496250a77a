/*
 * Holds one ship design as a Unity asset: a grid of module flags with its width and height, a
 * parallel modGrid, stats, rewards and a list of mods with hard-currency prices. The grid helpers
 * index cells as x + y*width. IsValid is the bounds-checked read that BuildCollisionPointList uses
 * to trace the outline of occupied cells into a polygon. GetModData and ApplyModData turn the mod
 * prices into, and back from, the ModData list that ConfigLoader passes in.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Data
{
	public class Blueprint : ScriptableObject
	{
		public enum ShipCategory
		{
			Fighter=0,
			Corvette=1,
			Frigate=2,
			Cruiser=3,
			Battleship=4,
			Carrier=5,
			Supercarrier=6,
			/// <summary>
			/// Hidden has no icon in BlueprintDatabase.CategoryIcon, which returns null for it.
			/// </summary>
			Hidden=7,
		}
		
		//For supports
		public Blueprint supportShip;
		public int supportShipCount=0;
		
		//Server
    	public int width=1;
    	public int height=1;
		public float baseMovementSpeed;
		public float baseTurnSpeed;
    	/// <summary>
    	/// Row-major and width*height long; a cell counts as occupied when its value is above zero.
    	/// </summary>
    	public ModuleTypes[] grid = new ModuleTypes[1];
		public int cost;
    	public string bpName;
		public string bpDescription;
    	public int requiredLevel;
    	public int tier;
    	/// <summary>
    	/// Indexed like grid, and GetModuleOffsetFix reads both at the same index, so it needs at
    	/// least grid's length.
    	/// </summary>
    	public int[] modGrid = new int[1];
    	public ShipCategory category;
    	public int repairTime;
		public int minRating;
		public int maxRating=-1; //no max
    	[System.Serializable]
        public class Mod
	    {
	        public string name;
	        public string spriteName;
	    	public int hardCost;
		public float spriteX;
		public float spriteY;
	    }
    	public List<Mod> mods = new List<Mod>();
    	public AudioClip engineLoopAudioClip;
		public List<Vector2> engineGlowPositions = new List<Vector2>();
		public float engineGlowScale = 1;
		public Sprite icon;
		public Vector2 shipGraphicOffset=Vector2.zero;
		public int xpReward=0;
		public int softReward=0;
		public int repairCost;
		public int hardCost;
		public int hardReward=0;
		public int rerollCost;
		public float sellChance=0;
		public int durability = 20;
		public int shipAttack=0;
		public int shipDefense = 0;
		public int ffaPriceExtra=0;
		
		/// <summary>
		/// Each flag sets one channel, so combinations mix. Example: Gun|Engine gives (1,1,0,1),
		/// yellow; no listed flag gives opaque black.
		/// </summary>
		public static Color GetModuleColor(ModuleTypes typeflags)
		{
			Color c = new Color(0f, 0f, 0f, 1f);
			if((typeflags & ModuleTypes.Gun)>0)
				c.r = 1f;
			if((typeflags & ModuleTypes.Defence)>0)
				c.b = 1f;
			if((typeflags & ModuleTypes.Engine)>0)
				c.g = 1f;
			return c;
		}

		/// <summary>
		/// Counts occupied cells. Example: a 2x2 grid with three non-zero entries gives 3.
		/// </summary>
		public int size
		{
			get{
				int s = 0;
				foreach(var x in grid){
					if(x>0)
						s++;
				}
				return s;
			}
		}
		
		public bool IsValid(int x, int y)
		{
			if(x<0 || y<0 || x>=width ||  y>= height)
				return false;
			// Example: with width 3, cell (1,2) reads grid[7].
			return grid[x+y*width]>0;
		}

		// Used for physics graphics
		public List<Vector2> BuildCollisionPointList()
		{
			List<EdgeLine> el = new List<EdgeLine>();
			
			// Starting at -1 lets each border cell be compared with the empty cell beyond it,
			// because IsValid reports anything out of bounds as empty. Cell (x,y) covers the
			// square from (x,y) to (x+1,y+1). Every edge is emitted with the shape on its left, so
			// one edge's end is the next edge's start.
			for(int y = -1; y< height; y++)
			{
				for(int x = -1; x <  width; x++)
				{
					bool c00 = IsValid(x, y);
					bool c10 = IsValid(x+1, y);
					bool c01 = IsValid(x, y+1);
					if(!c00 && (c10))
						el.Add(new EdgeLine(new Vector2(x+1, y+1), new Vector2(x+1, y)));
					if(!c00 && (c01))
						el.Add(new EdgeLine(new Vector2(x, y+1), new Vector2(x+1, y+1)));
					if((c00)&&!(c10))
						el.Add(new EdgeLine(new Vector2(x+1, y), new Vector2(x+1, y+1)));
					if((c00)&&!(c01))
						el.Add(new EdgeLine(new Vector2(x+1, y+1), new Vector2(x, y+1)));
				}
			}
			// Links each edge to the edge that starts where it ends; if several match, the last
			// one in the list wins.
			foreach(var e1 in el){
				foreach(var e2 in el){
					if(e1.end == e2.start)
						e1.next = e2;
				}
			}
			
			List<Vector2> vl = new List<Vector2>(); 
			// Needs at least one occupied cell so that el has an element, and only the outline
			// reached from el[0] is walked. Example: a single cell at (0,0) gives el[0] =
			// (0,0)->(1,0), and the walk yields (0,0), (1,0), (1,1), (0,1).
			EdgeLine current = el[0];
			while(current != null){
				vl.Add(current.start);
				current = current.next;
				if(current == el[0])
					break;
			}
			for(int i = 0; i< vl.Count; i++){
				// make sure that we have at least 3 vertexes
				if(i<vl.Count-2){
					Vector2 a = vl[i];
					Vector2 b = vl[i+1];
					Vector2 c = vl[i+2];
					
					// Unit edges in the same direction give a dot product of 1, or more once
					// merged, while turns give 0, so b is a middle point on a straight run. The
					// i-- rechecks the same a against its new neighbour.
					if(Vector2.Dot(b-a, c-b)>=1){
						vl.Remove(b);
						i--;
					}
				}
			}
			return vl;
		}

		public class EdgeLine
		{	
			public EdgeLine next;
			public Vector2 start;
			public Vector2 end;
			public EdgeLine(Vector2 start, Vector2 end)
			{
				this.start = start;
				this.end = end;
			}
		}
				
		/// <summary>
		/// Returns the smallest count of occupied cells in any row, paired with the height.
		/// Example: rows with 3, 1 and 2 occupied cells give (1, height).
		/// </summary>
		internal IntVector2 GetMinSize()
		{
			int x = int.MaxValue;
			//take lowest on every line
			for(int y =0; y<height; y++)
			{
				int line = 0;
				for(int j=0; j<width; j++)
				{
					if(grid[j + y*width]>0)
						line++;
				}
				if(line<x)
					x = line;
			}
			return new IntVector2(x, height);
		}


		public List<ModData> GetModData(){
			List<ModData> list = new List<ModData>();
			for(int i=0; i<mods.Count; i++){
				ModData md = new ModData();
				md.name = mods[i].name;
				md.hardPrice = mods[i].hardCost;
				list.Add(md);
			}
			return list;
		}

		/// <summary>
		/// Pairs entries by position and does not compare names. Example: with 3 mods and a list of
		/// 2, only the first two prices change.
		/// </summary>
		public void ApplyModData(List<ModData> list){
			// take the minimum of the lists
			int count = Mathf.Min(list.Count, mods.Count);
			for(int i=0; i<count; i++){
				mods[i].hardCost = list[i].hardPrice;
			}
		}

		/// <summary>
		/// y is the first row and x the first column that contains an occupied grid cell whose
		/// modGrid value is 0. Each stays 0 when no such cell exists.
		/// </summary>
		internal IntVector2 GetModuleOffsetFix()
		{
			int y = 0;
			for(int line = 0; line<height; line++)
			{
				bool lineFound = false;
				for(int j=0; j<width; j++)
				{
					if(modGrid[j + line*width]==0 && grid[j+line*width] != 0)
						lineFound = true;
				}
				if(lineFound)
				{
					y = line;
					break;
				}
			}
			int x = 0;
			
			for(int col = 0; col<width; col++)
			{
				bool colFound = false;
				for(int j=0; j<height; j++)
				{
					if(modGrid[col + j*width]==0 && grid[col+j*width] != 0)
						colFound = true;
				}
				if(colFound)
				{
					x = col;
					break;
				}
			}
			return new IntVector2(x, y);
				
		}

	}
}
