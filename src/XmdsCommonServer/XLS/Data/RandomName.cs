/*
 * Empty holder class whose nested PrefixName and SuffixName types each carry one string, a prefix
 * or a suffix respectively.
 */
namespace XmdsCommonServer.XLS.Data
{
    public class RandomName
    {
        public RandomName()
        {
        }

        public class PrefixName
        {
            /// <summary>
            /// 前缀
            /// </summary>
            public string prefix;
        }

        public class SuffixName
        {
            /// <summary>
            /// 后缀
            /// </summary>
            public string suffix;
        }
    }

}
