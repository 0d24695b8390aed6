/*
 * Builds the plate cursor from embedded resource bytes on first access, then returns the same
 * cached instance on every later call.
 */
using System.IO;
using System.Windows.Input;

namespace Draviza.Piro.ViewModels {
    public static class PiroCursors {
        private static Cursor _plateCursor;

        public static Cursor PlateCursor {
            get {
                if (_plateCursor == null) {
                    using (MemoryStream cursorStream = new MemoryStream(Resource.CursorPlate)) {
                        _plateCursor = new Cursor(cursorStream);
                    }
                }
                return _plateCursor;
            }
        }
    }
}
