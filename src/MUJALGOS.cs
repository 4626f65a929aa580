using System.CodeDom;
using System.Windows.Forms;

namespace DiplomkaSelberix
{
    internal class MUJALGOS
    {
        public MUJALGOS()
        {
        }
    }
}
