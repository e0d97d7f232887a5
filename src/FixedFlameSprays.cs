using ScriptingSystem;
