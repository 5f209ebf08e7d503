/*
 * Serializable pair of integer X and Y coordinates, with an empty constructor.
 */
using System;

namespace TD
{
  [Serializable]
  public class HUDPosition
  {
    public int X;
    public int Y;

    public HUDPosition()
    {
    }

    public HUDPosition(int x, int y)
    {
      X = x;
      Y = y;
    }
  }
}
