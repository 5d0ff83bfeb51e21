/*
 * Shows any exception it is handed as an error message box that carries the exception's message.
 */
using System;
using GARRERIA.Base.Utilities;

namespace GARRERIA.Base.Systems
{
    public class ExceptionManager
    {
        public void ProcessException(Exception e)
        {
            GARRERIAMessageBox.ShowErrorMessage(e.Message);
        }
    }
}
