using System.Drawing;
using System.Windows.Forms;
using IfcWin;

namespace Ifc
{
  /// <summary>
  /// Hauptfenster der Schnittstelle: fragt im Intervall der Einstellungen die Reservierungen ab.
  /// </summary>
  class IfcForm : Form
  {
    private readonly Timer timer = new Timer();

    public IfcForm()
    {
      Text = Program.ifcName;
      Icon = new Icon(IfcSettings.iconFile);
      timer.Interval = IfcSettings.interval * 1000;
      timer.Tick += (sender, e) => Program.IntervalAction();
      timer.Start();
    }
  }
}
