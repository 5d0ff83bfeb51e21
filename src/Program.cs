/*
 * Entry point: runs a single update with a newly built GARRERIAMain.
 */
using System;
using GARRERIA.Base.Systems;
using GARRERIA.Update;

namespace GARRERIA
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            new UpdateData(new GARRERIAMain()).Update();
        }
    }
}
