namespace DunGen { public class Dungeon { } }
