/*
 * Grid pathfinding over a tile map. TileMap keeps one Node per cell in a flat row-major array and
 * reports each cell's walkable four-way neighbours. AStar.Search runs an A* search over
 * GameData.Map: each round it sorts the open list to take the cheapest node, and it rebuilds the
 * path by following parent links back from the goal. The search state lives on the shared Node
 * objects, so every search on the same map reuses it, which is why Search resets the map before it
 * starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A grid cell that also carries its own A* bookkeeping, so each cell can take part in only one
/// search at a time.
/// </summary>
public class Node : IComparable
{
  public Vector2 position = new Vector2();

  /*f = estimated total cost*/
  public float estimatedTotalCost = 0.0f;

  /*g = cost so far*/
  public float costSoFar;

  /*how many nodes are combine to form it*/
  public int size = 0;

  /// <summary>
  /// Points to the node this one was best reached from. Search follows these links back from the
  /// goal, and TileMap.Reset clears them.
  /// </summary>
  public Node parent = null;

  /// <summary>
  /// GetNeighbors treats a cell as walkable only when this is zero or less.
  /// </summary>
  public int obstacleCount;

  public Node():base() 
  {
    costSoFar = 1f;
  }

  public Node(float x, float y)
  {
    position.x = x;
    position.y = y;
  }

  /// <summary>
  /// Orders nodes by estimatedTotalCost, lowest first, so after ArrayList.Sort the cheapest
  /// candidate sits at index 0. Ties return 0, and the unstable sort leaves their order
  /// unspecified.
  /// </summary>
  public int CompareTo(object obj)
  {
    Node n = ((Node)obj);
    
    if(this.estimatedTotalCost < n.estimatedTotalCost)
      return -1;
    if(this.estimatedTotalCost > n.estimatedTotalCost)
      return 1;
    else
      return 0;
  }
}

public class TileMap
{
  /// <summary>
  /// Stored row-major at index y*width + x. For example, with width 13, cell (2,3) sits at 41.
  /// </summary>
  private Node[] nodes;
  public int width;
  public int height;

  public TileMap(int w, int h)
  {
     width = w;
     height = h;
     nodes = new Node[width*height];
    
     for (int i = 0; i < w; i++)
       {
	 for (int j = 0; j < h; j++)
	   {
	     Node n = new Node(i,j);
	     n.position.x = i;
	     n.position.y = j;
      
	     nodes [j * width + i] = n;
	   }
       }
  }

  public Node GetNode(int x, int y)
  {
    return nodes[y*width + x];
  }
    
  /// <summary>
  /// Casting truncates toward zero, so (2.9, 1.2) reads cell (2,1).
  /// </summary>
  public Node GetNode(float x, float y)
  {
    return nodes[(int)y*width + (int)x];
  }

  /// <summary>
  /// Appends walkable in-bounds cells in west, north, east, south order. The bounds test runs
  /// before each lookup, and the list is not cleared here.
  /// </summary>
  public void GetNeighbors(Node node, Node goal, ArrayList neighbors)
  {
    //WEST
    if(node.position.x - 1f >= 0 && GetNode(node.position.x - 1f, node.position.y).obstacleCount <= 0)
      neighbors.Add(GetNode(node.position.x - 1, node.position.y));
    //NORTH
    if( node.position.y + 1 < height && GetNode(node.position.x, node.position.y + 1f).obstacleCount <= 0)
      neighbors.Add(GetNode(node.position.x, node.position.y+1));
    //EAST
    if( node.position.x + 1 < width && GetNode(node.position.x + 1f, node.position.y).obstacleCount <= 0)
      neighbors.Add(GetNode(node.position.x+1, node.position.y));
    //SOUTH
    if( node.position.y - 1 >= 0 && GetNode(node.position.x, node.position.y - 1f).obstacleCount <= 0)
      neighbors.Add(GetNode(node.position.x, node.position.y-1f));
  }

  /// <summary>
  /// Only parent links need clearing: Search always writes a node's costSoFar before it reads it in
  /// the same run.
  /// </summary>
  public void Reset()
  {
    for (int i = 0; i < nodes.Length; i++)
      {
	nodes[i].parent = null;
      }
  }
   
}

public class AStar
{
  /// <summary>
  /// A* over GameData.Map, four-way with a cost of one a step and the Manhattan distance as the
  /// estimate. Returns the path from start to goal, both included; empty when goal can't be
  /// reached.
  /// </summary>
  public static List<Node> Search(Node start, Node goal)
  {
    // Without this reset, parent links from an earlier search could extend the rebuilt path. Start
    // keeps a null parent, which ends the walk back.
    GameData.Map.Reset();
    ArrayList open = new ArrayList();
    ArrayList closed = new ArrayList();
    ArrayList neighbors = new ArrayList();

    start.costSoFar = 0;
    start.estimatedTotalCost = Estimate(start, goal);
    open.Add(start);

    while (open.Count > 0)
      {
	open.Sort();
	Node node = (Node)open[0];
	open.RemoveAt(0);

	if (node == goal)
	  {
	    List<Node> path = new List<Node>();
	    // Inserting at the front puts the path in start-first order. When start is the goal, the
	    // path has one node.
	    for (Node n = goal; n != null; n = n.parent)
	      path.Insert(0, n);
	    return path;
	  }
	closed.Add(node);

	neighbors.Clear();
	GameData.Map.GetNeighbors(node, goal, neighbors);
	foreach (Node n in neighbors)
	  {
	    // Every step costs 1.
	    float cost = node.costSoFar + 1;
	    bool isOpen = open.Contains(n);
	    // Skips nodes that are already closed, and open nodes already reached at equal or lower
	    // cost. With unit four-way steps the Manhattan estimate is consistent, so closed nodes
	    // never need reopening.
	    if (closed.Contains(n) || (isOpen && cost >= n.costSoFar))
	      continue;

	    n.costSoFar = cost;
	    n.estimatedTotalCost = cost + Estimate(n, goal);
	    n.parent = node;
	    if (!isOpen)
	      open.Add(n);
	  }
      }
    // The open list ran out without reaching the goal.
    return new List<Node>();
  }

  private static float Estimate(Node node, Node goal)
  {
    // Manhattan distance; for example, from (1,2) to (4,6) it gives 3 + 4 = 7.
    return Mathf.Abs(node.position.x - goal.position.x) + Mathf.Abs(node.position.y - goal.position.y);
  }
}
