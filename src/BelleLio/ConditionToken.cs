/*
 * Exposes one shared LanguageClassCommon instance through a static field.
 */
using TeltaZo.Resources;

namespace BelleLio
{
    static class ConditionToken
    {
        public static TeltaZo.Resources.LanguageClassCommon Common = new LanguageClassCommon();
    }
}
