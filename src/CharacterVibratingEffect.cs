// キャラクタがぶれる
public class CharacterVibratingEffect : NEffect<CharacterVibratingEffect> {
}
