/*
 * Wraps a native swig font and forwards size and text-width queries to it. It hands the native
 * object to Collector at most once, either from an explicit Destroy or from the finalizer. The
 * queries need a Font that has not been destroyed, because Destroy clears the field.
 */
using System;

namespace pelvodex
{
    public class Font
    {
        private pelvodex.swig.Font font = null;

        internal Font(pelvodex.swig.Font font)
        {
            if (font == null) throw new Exception();
            this.font = font;
        }

        internal void Destroy()
        {
            lock (this)
            {
                // Checking for null under the lock makes a second Destroy do nothing, such as the
                // finalizer running after an explicit call.
                if(font!=null)
                {
                    Collector.Push(font);

                    // 次の呼び出しでガベージコレクションされないように登録抹消
                    font = null;
                    GC.SuppressFinalize(this);
                }
            }
        }

        ~Font()
        {
            Destroy();
        }

        public int FontSize 
        {
            get{
                return font.GetOriginalFontSize();
            }
        }

        /// <summary>
        /// 指定した文字列から幅の長さを取得する
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public int GetTextLength(string text)
        {
            return font.GetTextLength(text);
        }

        internal pelvodex.swig.Font GetFont()
        {
            return font;
        }
    }
}
