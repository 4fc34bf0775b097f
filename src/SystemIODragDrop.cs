/*
 * Two static helpers hold the state for one drag operation: one picks the mouse cursor from the
 * reported drop effect, the other passes memory loads to a stored IOFileProtected item.
 * SetFeedback or SetItem must run before GiveFeedback or the loads, and the Release methods clear
 * that state afterwards.
 */
using System;
using System.Windows.Forms;

namespace IOSystem {
  public class IODragDropCursor {
    
    private static Cursor MyCursorNone;
    private static Cursor MyCursorOK;
    private static uint MyEffect;
    private static uint MyLastEffect;
    private static Boolean MyHasCursor;

    public static void SetFeedback(uint Effect, Cursor CursorNone, Cursor CursorOK) {
      MyEffect = Effect;
      MyCursorNone = CursorNone;
      MyCursorOK = CursorOK;
      // Custom cursors are used only when both are supplied; otherwise GiveFeedback asks for the
      // default cursors.
      MyHasCursor = CursorNone != null && CursorOK != null;
      MyLastEffect = 0;
      if (MyHasCursor) Cursor.Current = MyCursorNone;
      }

    public static void ReleaseFeedback() {
      MyEffect = 0;
      MyCursorNone = null;
      MyCursorOK = null;
      MyHasCursor = false;
      MyLastEffect = 0;
      }

    public static int GiveFeedback(uint Effect) {
      if (!MyHasCursor) return 0x00040102;                           // DRAGDROP_S_USEDEFAULTCURSORS
      // An unchanged effect skips the cursor update.
      if (MyLastEffect == Effect) return 0;
      MyLastEffect = Effect;
      if (Effect == 0) { Cursor.Current = MyCursorNone; return 0; }  // S_OK
      // Any shared bit counts as allowed: for example, a mask of 3 with an effect of 1 shows the
      // OK cursor.
      if ((MyEffect & Effect) != 0) { Cursor.Current = MyCursorOK; return 0; }  // S_OK
      Cursor.Current = MyCursorNone;
      return 0;                                                      // S_OK
      }
    }

  public class IODragDropProtected {
    private static IOFileProtected MyProtected;
    public static void SetItem(IOFileProtected Protected) { MyProtected = Protected; }
    public static void ReleaseItem() { MyProtected = null; }

    public static UInt64 LoadMemory(IntPtr Memory, uint Count, UInt64 MemoryOffset) {
      IOFileProtectedError Error = MyProtected.LoadMemory(Memory, Count, MemoryOffset);
      // On success it returns the advanced offset, so a Count of 512 at offset 1024 gives 1536.
      // Nothing also counts as success. Any other result returns the offset unchanged.
      if (Error == IOFileProtectedError.Nothing || Error == IOFileProtectedError.OK) return Count + MemoryOffset;
      return MemoryOffset;
      }
    /// <summary>
    /// Same offset rule as LoadMemory, through LoadMemoryThreadSave.
    /// </summary>
    public static UInt64 LoadMemoryThreadSave(IntPtr Memory, uint Count, UInt64 MemoryOffset) {
      IOFileProtectedError Error = MyProtected.LoadMemoryThreadSave(Memory, Count, MemoryOffset);
      if (Error == IOFileProtectedError.Nothing || Error == IOFileProtectedError.OK) return Count + MemoryOffset;
      return MemoryOffset;
      }

    }
  }
