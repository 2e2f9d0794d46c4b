// テキストの文字がぶれる
public class TextVibratingEffect : NEffect<TextVibratingEffect> {
}
