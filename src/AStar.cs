using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Ordered by estimatedTotalCost alone, so a sorted list gives the lowest estimate first. CompareTo
/// casts its argument, so comparing with anything other than a Node throws.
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

  public Node parent = null;

  /// <summary>
  /// A tile counts as walkable for GetNeighbors only while this is zero or less.
  /// </summary>
  public int obstacleCount;

  public Node():base() 
  {
    // Only this constructor starts costSoFar at 1. The (x, y) constructor leaves it at 0.
    costSoFar = 1f;
  }

  public Node(float x, float y)
  {
    position.x = x;
    position.y = y;
  }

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
      
	     // Row-major layout, index = y * width + x. With width 12, tile (3, 2) sits at 27.
	     nodes [j * width + i] = n;
	   }
       }
  }

  public Node GetNode(int x, int y)
  {
    int num =  y*width + x;
    return nodes[num];
  }
    
  public Node GetNode(float x, float y)
  {
    // Both coordinates are truncated toward zero and not range-checked. Callers must keep them
    // inside width and height.
    int num =  (int)y*width + (int)x;
    return nodes[num];
  }

  /// <summary>
  /// Four-way moves only, checked in the order west, north, east, south. Results are appended, so
  /// the caller must clear the list.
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
  /// Only parent links are cleared. Cost fields keep their old values.
  /// </summary>
  public void Reset()
  {
    for (int i = 0; i < nodes.Length; i++)
      {
	nodes[i].parent = null;
      }
  }
   
}
