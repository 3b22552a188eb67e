/*
 * Maps scene template IDs to XmdsServerScene subclasses tagged with XmdsExtensionZoneAttribute,
 * then builds scenes from that map. Init must run before CreateScene; otherwise the map is empty
 * and every scene falls back to the base XmdsServerScene.
 */
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.ZoneEditor;
using CommonAI.ZoneServer.CYVATROModule;
using CommonLang;
using CommonLang.Property;
using System;
namespace XmdsCommonServer.Plugin.Scene
{
    public class XmdsSceneFactory
    {
        /// <summary>
        /// Guards against re-scanning, so Init does its work only once per process.
        /// </summary>
        static bool m_FinishInit = false;
        static HashMap<int, Type> m_ExtensionTypes = new HashMap<int, Type>();

        /*-----------------------------------------------------------
        * Notice: XmdsExtensionZoneAttribute
        * 模版ID与场景服务器版本管理解析
         ------------------------------------------------------------*/
        public static void Init()
        {
            if (m_FinishInit)
                return;

            // Only subclasses carrying the attribute are registered; untagged ones are ignored.
            var sceneTypes = ReflectionUtil.GetNoneVirtualSubTypes(typeof(XmdsServerScene));

            foreach (Type type in sceneTypes)
            {
                XmdsExtensionZoneAttribute attr = PropertyUtil.GetAttribute<XmdsExtensionZoneAttribute>(type);
                if (attr != null)
                {
                    m_ExtensionTypes.Put(attr.TemplateID, type);
                }
            }

            m_FinishInit = true;
        }

        public static XmdsServerScene CreateScene(TemplateManager templates, InstanceZoneListener listener, SceneData data, GSCreateAreaData gsData, string bindGameSrvId)
        {
            Type extensionType;
            if (m_ExtensionTypes.TryGetValue(data.TemplateID, out extensionType))
            {
                // The argument order must match a constructor of the tagged type, and the extra
                // space-dive size is not passed here.
                return ReflectionUtil.CreateInstance(extensionType, new object[] { templates, listener, data, gsData, bindGameSrvId }) as XmdsServerScene;
            }
            // The fallback scene also takes a size derived from the scene type.
            return new XmdsServerScene(templates, listener, data, gsData, bindGameSrvId, CYVATROModule.GetSpaceDiveSize(data.sceneType));
        }
    }
}
