/*
 * Switches the current thread's UI culture between Chinese and English, then re-applies a form's
 * localized designer resources to the form, its child controls and its menu items by walking them
 * recursively. SetLang picks the culture, builds a ComponentResourceManager for the form's type
 * and hands the tree to the two AppLang overloads. Two further methods rewrite MainForm's status
 * labels from the numeric codes in StartupForm.BrushState and StartupForm.DeviceId, choosing the
 * text by StartupForm.isChinese.
 */
using serialPortUpperComputer;
using UserApplication;

namespace serialPortUpperComputer
{
    class LanguageHelper
    {
        /// <summary>
        /// 修改语言   设置CameraTest 语言
        /// </summary>
        /// <param name="lang"></param>
        private static void SetAllLang(string lang)
        {
            //cn，设置当前语言
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(lang);

            Form form1 = (Form)System.Reflection.Assembly.Load("CameraTest").CreateInstance("MainForm")!;
            if (form1 != null)
            {
                var resources = new System.ComponentModel.ComponentResourceManager();
                resources.ApplyResources(form1, "$this");
                AppLang(form1, resources);
            }
        }

        /// <summary>
        /// 修改语言
        /// </summary>
        /// <param name="isChinese">true 中文 false 英文</param>
        /// <param name="form"></param>
        /// <param name="formType"></param>
        public static void SetLang(bool isChinese, Form form,Type formType)
        {
            // Any false value selects "en"; both are neutral cultures, so a lookup that finds no
            // entry for them falls back to the default resources.
            string lang = "zh";
            if (!isChinese)
            {
                lang = "en";
            }
            //cn，设置当前语言
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(lang);
            // The culture changes only for the calling thread, and it changes even when form is
            // null; resources are applied only when a form is given.
            if (form != null)
            {
                // Resources are read for formType, not form.GetType(), so the caller chooses which
                // form's resources supply the texts; "$this" is the key prefix the designer uses
                // for the form itself.
                var resources = new System.ComponentModel.ComponentResourceManager(formType);
                resources.ApplyResources(form, "$this");
                AppLang(form, resources);
            }
        }

        /// <summary>
        /// The control passed in is not updated here, only its descendants, which is why the caller
        /// applies "$this" first. Each child is looked up by its Name, and a child with no matching
        /// entries keeps its current properties.
        /// </summary>
        private static void AppLang(Control control, System.ComponentModel.ComponentResourceManager resources)
        {
            //control和它的所有子控件都算上
            if (control is MenuStrip)
            {
                // A MenuStrip's items are not in its Controls collection, so they are walked
                // separately here.
                resources.ApplyResources(control, control.Name);
                var menuStrip = (MenuStrip)control;
                if (menuStrip.Items.Count > 0)
                {
                    // Only menu items are walked; separators and other item types are skipped.
                    foreach (ToolStripMenuItem toolStripItem in menuStrip.Items.OfType<ToolStripMenuItem>())
                    {
                        // The argument is a ToolStripMenuItem, not a Control, so this call
                        // resolves to the overload below.
                        AppLang(toolStripItem, resources);
                    }
                }
            }
            foreach (Control subCtrl in control.Controls)
            {
                resources.ApplyResources(subCtrl, subCtrl.Name);
                AppLang(subCtrl, resources);
            }
        }

        private static void AppLang(ToolStripMenuItem item, System.ComponentModel.ComponentResourceManager resources)
        {
            if (item != null)
            {
                resources.ApplyResources(item, item.Name);
                if (item.DropDownItems.Count > 0)
                {
                    // Sub-items are walked the same way, so a separator in a drop-down is skipped.
                    foreach (ToolStripMenuItem toolStripItem in item.DropDownItems.OfType<ToolStripMenuItem>())
                    {
                        AppLang(toolStripItem, resources);
                    }
                }
            }
        }

        /// <summary>
        /// 修改当前刷子状态     依赖 StartupForm.isChinese,StartupForm.BrushState
        /// </summary>
        public static void ChangeBrushState()
        {
            // These methods set MainForm's labels directly, so they must run on the thread that
            // owns those controls.
            if (StartupForm.isChinese)
            {
                // Code 1 marks the factory as configured in label4, 2 marks the user as configured
                // in label5, 3 marks both and 255 clears both; any other value leaves both labels
                // as they were.
                switch (StartupForm.BrushState){
                    case 1:
                        MainForm.label4.Text = "工厂已配置";
                        MainForm.label5.Text = "";
                        break;
                    case 2:
                        MainForm.label4.Text = "";
                        MainForm.label5.Text = "用户已配置";
                        break;
                    case 3:
                        MainForm.label4.Text = "工厂已配置";
                        MainForm.label5.Text = "用户已配置";
                        break;
                    case 255:
                        MainForm.label4.Text = "";
                        MainForm.label5.Text = "";
                        break;
                }
            }
            else
            {
                switch (StartupForm.BrushState){
                    case 1:
                        MainForm.label4.Text = "The factory has been configured.";
                        MainForm.label5.Text = "";
                        break;
                    case 2:
                        MainForm.label4.Text = "";
                        MainForm.label5.Text = "User has configured.";
                        break;
                    case 3:
                        MainForm.label4.Text = "The factory has been configured.";
                        MainForm.label5.Text = "User has configured.";
                        break;
                    case 255:
                        MainForm.label4.Text = "";
                        MainForm.label5.Text = "";
                        break;
                }
            }
        }

        /// <summary>
        /// 修改设备名  依赖 StartupForm.isChinese,StartupForm.DeviceId
        /// </summary>
        public static void ChangeDeviceName()
        {
            // Codes 1 to 5 pick the device type text for label3; any other code leaves label3
            // unchanged.
            if (StartupForm.isChinese)
            {
                switch (StartupForm.DeviceId)
                {
                    case 1:
                        MainForm.label3.Text = "脉冲型";
                        break;
                    case 2:
                        MainForm.label3.Text = "PWM型";
                        break;
                    case 3:
                        MainForm.label3.Text = "电压型";
                        break;
                    case 4:
                        MainForm.label3.Text = "电流型";
                        break;
                    case 5:
                        MainForm.label3.Text = "电阻型";
                        break;
                }
            }
            else
            {
                switch (StartupForm.DeviceId)
                {
                    case 1:
                        MainForm.label3.Text = "Pulse Type";
                        break;
                    case 2:
                        MainForm.label3.Text = "PWM Type";
                        break;
                    case 3:
                        MainForm.label3.Text = "Voltage Type";
                        break;
                    case 4:
                        MainForm.label3.Text = "Current Type";
                        break;
                    case 5:
                        MainForm.label3.Text = "Resistive type";
                        break;
                }
            }
        }
    }
}
