// 画面のフラッシュ
public class FlashEffect : NEffect<FlashEffect> {
}
