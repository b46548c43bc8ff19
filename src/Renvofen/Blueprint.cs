/*
 * Holds an ID and a list of blocks, with methods that add, remove or reset the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Renvofen {
	public class Blueprint  {

		public int ID;
		public List<Block> blocks; // Complete blueprint relative to layout.one being zero

		public Blueprint(){
			blocks = new List<Block>();
		}
	
		/// <summary>
		/// Replaces the list, so anything still holding the old list keeps its old contents.
		/// </summary>
		public void clear(){
			blocks = new List<Block>();
		}
		public void addBlock(Block b){
			blocks.Add(b);
		}
		public void removeBlock(Block b){
			blocks.Remove(b);
		}
	}
}
