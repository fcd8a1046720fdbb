namespace FortuneKit.Domain;

public enum Gender { Unknown, Male, Female }
