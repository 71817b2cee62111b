using FFImageLoading.Forms;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;

namespace EvmeZa.Pages
{
    public partial class ParkingBillPage
    {
    }
}
