using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class EditorReadOnlyAttribute : PropertyAttribute{}

#if UNITY_EDITOR
[CustomPropertyDrawer(typeof(EditorReadOnlyAttribute))]
public class EditorReoadOnlyDrawer : PropertyDrawer
{

	public override void OnGUI (Rect position, SerializedProperty prop, GUIContent label)
	{
		bool prev = GUI.enabled;
		GUI.enabled = false;
		EditorGUI.PropertyField(position, prop, label, true);
		GUI.enabled = prev;
	}

	public override float GetPropertyHeight (SerializedProperty prop, GUIContent label)
	{
		return EditorGUI.GetPropertyHeight(prop, label, true);
	}
}
#endif
