/*
 * Builds a fixed-size dialog that shows this assembly's product name and version above an OK
 * button. The constructor sets the title and label texts only after InitializeComponent has
 * created the controls. The OK button's DialogResult closes the dialog when it is shown modally.
 */
using System.Reflection;
using System.Windows.Forms;

namespace CsvTest
{
  /// <summary>
  /// The dialog of Ayuda > Acerca de...: the product name and version, and an OK button.
  /// </summary>
  public class MainAboutBox : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label productLabel;
    private System.Windows.Forms.Label versionLabel;
    private System.Windows.Forms.Button okButton;

    public MainAboutBox()
    {
      InitializeComponent();
      this.Text = string.Format("Acerca de {0}", MainAboutBox.AssemblyProduct);
      this.productLabel.Text = MainAboutBox.AssemblyProduct;
      this.versionLabel.Text = string.Format("Versión {0}", Assembly.GetExecutingAssembly().GetName().Version);
    }

    /// <summary>
    /// The product name of this assembly, from its AssemblyProductAttribute.
    /// </summary>
    public static string AssemblyProduct
    {
      get
      {
        object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
        // With no AssemblyProductAttribute the name is empty, so the title reads just "Acerca de
        // ".
        return attributes.Length == 0 ? string.Empty : ((AssemblyProductAttribute) attributes[0]).Product;
      }
    }

    private void InitializeComponent()
    {
      this.productLabel = new System.Windows.Forms.Label();
      this.versionLabel = new System.Windows.Forms.Label();
      this.okButton = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // productLabel
      // 
      this.productLabel.Location = new System.Drawing.Point(12, 12);
      this.productLabel.Name = "productLabel";
      this.productLabel.Size = new System.Drawing.Size(270, 20);
      this.productLabel.TabIndex = 0;
      // 
      // versionLabel
      // 
      this.versionLabel.Location = new System.Drawing.Point(12, 36);
      this.versionLabel.Name = "versionLabel";
      this.versionLabel.Size = new System.Drawing.Size(270, 20);
      this.versionLabel.TabIndex = 1;
      // 
      // okButton
      // 
      this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.okButton.Location = new System.Drawing.Point(207, 68);
      this.okButton.Name = "okButton";
      this.okButton.Size = new System.Drawing.Size(75, 23);
      this.okButton.TabIndex = 2;
      this.okButton.Text = "&OK";
      // 
      // MainAboutBox
      // 
      this.AcceptButton = this.okButton;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(294, 103);
      this.Controls.Add(this.productLabel);
      this.Controls.Add(this.versionLabel);
      this.Controls.Add(this.okButton);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "MainAboutBox";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.ResumeLayout(false);
    }
  }
}
