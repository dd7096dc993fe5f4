[ModTool]
Stand-in tag: this mod was made with the ModTool collection.
