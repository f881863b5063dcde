/*
 * Turns a DesignTemplateValidation code into a Japanese error dialog with a fixed headline and a
 * reason for each of the four failure codes. Any other code, Success included, matches no case and
 * shows the headline with an empty reason.
 */
using System.Windows.Forms;

namespace ZenneNix.Helper
{
    public static  class UIHelper
    {
        /**
         * <summary>
         * エラー時の文言の生成
         * </summary>
         */
        public static void AlertLoadDesignTemplateError(DesignTemplateValidation errorCode)
        {
            var message = "デザインテンプレートの読み込みに失敗しました。\r\n";
            var reason = "";
            switch (errorCode)
            {
                case DesignTemplateValidation.UnzipError:
                    reason = "デザインテンプレートの解凍に失敗しました。正しいzip形式のデザインファイルか確認してください。";
                    break;
                case DesignTemplateValidation.DataTreeError:
                    reason = "デザインテンプレートのフォルダ構成が正しくありません。正しいデザインファイルか確認してください。";
                    break;
                case DesignTemplateValidation.NoYamlError:
                    reason = "デザインテンプレートに必須のlandscape.yamlが含まれていません。";
                    break;
                case DesignTemplateValidation.FormatError:
                    reason = "デザインテンプレートのyamlの書式が正しくありません。";
                    break;
            }
            // The headline already ends in CRLF and another is added here, which leaves a blank
            // line between headline and reason.
            MessageBox.Show(message +"\r\n" + reason, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
}
