// Stand-in for MaterialSkin's MaterialForm (MaterialSkin is not served here): a plain Form.
namespace MaterialSkin.Controls
{
    public class MaterialForm : Form
    {
    }
}
