namespace BelviTec
{
    partial class BimProcessForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblConvertCount;
        private System.Windows.Forms.Button cmdResultDir;
        private System.Windows.Forms.Button cmdSrcDir;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textResultDir;
        private System.Windows.Forms.TextBox textSrcDir;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdProcess;
        private System.Windows.Forms.RadioButton radioCreateLayer;
        private System.Windows.Forms.RadioButton radioMergeLayer;
        private System.Windows.Forms.TextBox textMergeName;
        private System.Windows.Forms.CheckBox checkOptimizeHighBuilding;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
