/*
 * Declares the contracts for creating and destroying DUT objects at a named location, and for
 * views told when they are shown.
 */
using System.Collections.Generic;

namespace Hermes.Data
{
  public interface IDUTLifeCircle
  {
    DUT NewDUT(string location);
    void DestoryDUT(DUT dut, string location);
  }

  // 標明 ScreenItem 的集合是一個有系統意義的集合。
  public interface IScreenItemContainer
  {
    IEnumerable<ScreenItem> Screens { get; }
  }

  public interface IScreenItemView
  {
    void DisplayChanged(bool isDisplay);
  }
}
