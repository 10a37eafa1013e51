/*
 * Groups balls under an over id, with the bowler and completion flag.
 */
using System.Collections.Generic;

namespace CricApp.Data
{
	public class Over
	{
		public string Id { get; set; }
		public long Bowler { get; set; }
		public bool Completed { get; set; }
		public List<Ball> Balls { get; set; }
	}
}
