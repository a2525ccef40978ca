/*
 * Declares the cursor, error message and closing calls a view provides.
 */
using System;

namespace GRBase.generico
{
    public interface IView
    {
        void showWaitCursor();
        void showDefaultCursor();
        void showMessage(Exception exception);
        void Fecha(bool buttonPressed);
    }
}
