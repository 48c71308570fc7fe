/*
 * Turns a rectangle into an editable text field driven by the platform input method. OnUpdate
 * handles editing from left-button pushes. A push inside the box enables the input method and
 * seeds it with Text. A push outside the box disables it. While editing, Text is refreshed from
 * the input method on every update. DrawActor reads the same Editing flag and input-method state
 * to paint the background, the committed text, the highlighted composition string, a candidate
 * list below the box and a blinking cursor.
 */
using System;

namespace pelvodex
{
	/// <summary>
	/// 入力メソッドを扱うアクター
	/// </summary>
	public class Actor2DInputMethod : Actor2D
	{
		/// <summary>
		/// Committed text. While editing, OnUpdate overwrites it with the input method's text on
		/// every update.
		/// </summary>
		string text;
		/// <summary>
		/// 現在編集している文字
		/// </summary>
		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		Font font = null;
		/// <summary>
		/// フォントを設定する
		/// </summary>
		public Font Font
		{
			get
			{
				return font;
			}
			set
			{
				// A null font is stored as is but leaves FontSize at its previous value; DrawActor
				// then draws only the background.
				font = value;
				if (font != null)
				{
					// FontSize follows the font so that DrawText calls receive a size matching the
					// font's measurements.
					FontSize = font.FontSize;
				}
			}
		}
		/// <summary>
		/// フォントサイズ
		/// </summary>
		public int FontSize = 0;
		/// <summary>
		/// テキストボックスのサイズ (変換候補などの大きさは含まれません)
		/// </summary>
		public Point2D TextBoxSize = new Point2D(0, 0);
		/// <summary>
		/// 要素間のマージン
		/// </summary>
		public int TextMergin = 0;
		/// <summary>
		/// テキストボックスの背景色
		/// </summary>
		public Color TextBoxBackgroundColor = Color.White;
		/// <summary>
		/// 入力中の文字の背景色
		/// </summary>
		public Color ComposingColor = Color.LightGray;
		/// <summary>
		/// 選択中の文節の背景色
		/// </summary>
		public Color ComposingSelectedColor = Color.Gray;
		/// <summary>
		/// 変換候補の背景色
		/// </summary>
		public Color CandidateColor = Color.LightGray;
		/// <summary>
		/// 選択中の変換候補の背景色
		/// </summary>
		public Color CandidateSelectedColor = Color.Gray;
		/// <summary>
		/// 入力カーソルの色
		/// </summary>
		public Color CursorColor = Color.Black;
		/// <summary>
		/// 入力カーソルを常に表示し続けるか
		/// </summary>
		public bool DoAlwaysShowsCursor = true;

		bool editing;
		/// <summary>
		/// 編集中か
		/// </summary>
		public bool Editing { get { return editing; } private set { editing = value; } }

		/// <summary>
		/// 編集を開始する
		/// </summary>
		public void StartToEdit()
		{
			// Only sets the flag. The input method is not enabled here; the last block of OnUpdate
			// enables it on the next update because Editing is true and InputMethod.Enable is
			// false.
			Editing = true;
		}

		/// <summary>
		/// 入力メソッドを扱うアクター
		/// </summary>
		public Actor2DInputMethod()
		{
			Text = string.Empty;

			// 初期化
			Editing = false;
		}

		/// <summary>
		/// 更新を行う
		/// </summary>
		public override void OnUpdate()
		{
			if (Editing)
			{
				if (Mouse.LeftState == MouseState.Push)
				{
					var point = Mouse.Position;
					// The hit area runs from Position to Position + TextBoxSize with strict
					// comparisons, so a push exactly on an edge counts as outside.
					if (!(Position.X < point.X
						&& point.X < Position.X + TextBoxSize.X
						&& Position.Y < point.Y
						&& point.Y < Position.Y + TextBoxSize.Y))
					{
						// ビジネスロジック：枠外でのクリックで状態を解除

						// 編集終了
						InputMethod.Enable = false;
						Editing = false;
					}
				}

				// 編集終了判定
				if (Editing)
				{
					// Skipped on the update that ended editing, so Text keeps its last synced
					// value.
					Text = InputMethod.Text;
				}
			}
			else
			{
				if (Mouse.LeftState == MouseState.Push)
				{
					var point = Mouse.Position;
					// Uses the same strict hit test as the outside check, so an edge push neither
					// starts nor ends editing.
					if (Position.X < point.X
						&& point.X < Position.X + TextBoxSize.X
						&& Position.Y < point.Y
						&& point.Y < Position.Y + TextBoxSize.Y)
					{
						// ビジネスロジック：枠内でのクリックで入力開始

						// 入力開始
						if (InputMethod.Enable == false)
						{
							InputMethod.Enable = true;
						}
						Editing = true;

						// Seeds the input method with the committed text so that editing resumes
						// from it instead of from the input method's previous contents.
						InputMethod.Text = Text;
					}
				}
			}

			// 編集中
			if (Editing)
			{
				// 入力可能になっていないかをチェック
				if (InputMethod.Enable == false)
				{
					// アクティブウインドウが切り変わった場合、InputMethod.Enableを再開しないとキーボードが受け付けなくなる。
					InputMethod.Enable = true;
					InputMethod.Text = Text;
				}
			}

		}

		/// <summary>
		/// アクターを描画する
		/// </summary>
		protected override void DrawActor()
		{
			// テキストボックス
			DrawRectangle(new Vector2D(), new Vector2D(), CenterPosition.UpperLeft, 0.0f, new Vector2D(1, 1), new RectF(0, 0, TextBoxSize.X + TextMergin * 2, TextBoxSize.Y + TextMergin * 2), null, new Color[] { TextBoxBackgroundColor, TextBoxBackgroundColor, TextBoxBackgroundColor, TextBoxBackgroundColor }, AlphaBlend.Blend, DrawingPriority);

			// フォントがなければ、以後処理しない
			if (font == null) return;

			// テキストボックスに入力しているテキスト
			int pos = TextMergin;
			// pos is the running x offset from the actor origin. It starts after the left margin
			// and advances past each drawn piece, so the cursor lands at its final value.
			DrawText(new Vector2D(pos, TextMergin), new Vector2D(), CenterPosition.UpperLeft, Text, FontSize, Color, Font, DrawingPriority);
			pos += Font.GetTextLength(Text);

			// 入力中
			if (Editing)
			{
				// candidateX will hold the x of the first clause being converted; the candidate
				// list is anchored there.
				int candidateX = 0;
				// Candidate rows start one margin below the padded box, whose height is
				// TextBoxSize.Y + 2 * TextMergin. For example, height 20 and margin 4 give 28 + 4
				// = 32.
				int candidateY = TextBoxSize.Y + TextMergin * 2 + TextMergin;
				// Stays false unless a NotConverted or TargetConverted character is found, and the
				// candidate list is drawn only when it is true.
				bool hasCandidateX = false;

				// 現在の文字入力情報を取得
				if (InputMethod.IsComposing)
				{
					// Remembers where the composition starts so the whole string can be drawn over
					// the per-character rectangles afterwards.
					int compositionX = pos;

					// 入力中の文字に注釈をつける
					var str = InputMethod.CompositionText;
					var atts = InputMethod.CompositionAttributes;
					// str[i] is indexed by attribute position, so each attribute is taken to
					// describe one character of the composition text.
					for (int i = 0; i < atts.Length; i++)
					{
						Color color = new Color();
						if (atts[i] == InputMethodCursorAttribute.Converted) { color = ComposingColor; }
						else if (atts[i] == InputMethodCursorAttribute.Input) { color = ComposingColor; }
						else if (atts[i] == InputMethodCursorAttribute.NotConverted)
						{
							color = ComposingSelectedColor; if (hasCandidateX == false)
							{
								// Only the first matching character sets the anchor. For example,
								// with margin 4 and committed text 40 wide, pos is 44; after one
								// converted character 16 wide, a following target character gives
								// candidateX = 60.
								candidateX = pos; hasCandidateX = true;
							}
						}
						else if (atts[i] == InputMethodCursorAttribute.TargetConverted)
						{
							color = ComposingSelectedColor; if (hasCandidateX == false)
							{
								candidateX = pos; hasCandidateX = true;
							}
						}
						else { color = ComposingSelectedColor; }

						int length = Font.GetTextLength(str[i].ToString());

						// Each highlight spans the full padded box height and the measured width
						// of one character.
						DrawRectangle(new Vector2D(pos, 0), new Vector2D(), CenterPosition.UpperLeft, 0.0f, new Vector2D(1, 1), new RectF(0, 0, length, TextBoxSize.Y + TextMergin * 2), null, new Color[] { color, color, color, color }, AlphaBlend.Blend, DrawingPriority);

						pos += length;
					}

					// Drawn after the rectangles so that the characters appear on top of their
					// highlights.
					DrawText(new Vector2D(compositionX, TextMergin), new Vector2D(), CenterPosition.UpperLeft, InputMethod.CompositionText, FontSize, Color, Font, DrawingPriority);
				}

				// 変換候補一覧の描写
				if (InputMethod.IsOpenedCandidate() && hasCandidateX)
				{
					// Shows a window from one entry before the selection to four after it, with
					// the end exclusive.
					int candBegin = InputMethod.GetSelectedCandidateIndex() - 1;
					int candEnd = InputMethod.GetSelectedCandidateIndex() + 4;

					candBegin = Math.Max(candBegin, 0);
					// Example: selection 0 with 10 candidates clamps begin from -1 to 0 and end to
					// 4, giving entries 0 to 3. Selection 7 with 9 candidates gives entries 6 to
					// 8.
					candEnd = Math.Min(candEnd, InputMethod.GetCandidateCount());
					int candSelect = InputMethod.GetSelectedCandidateIndex();
					int max = 0;

					// The first pass measures every visible candidate so that all rows share one
					// width: the widest text plus both margins.
					for (var i = candBegin; i < candEnd; i++)
					{
						string s = InputMethod.GetCandidate(i);
						int length = Font.GetTextLength(s) + TextMergin * 2;
						max = Math.Max(max, length);
					}

					for (var i = candBegin; i < candEnd; i++)
					{
						Color color = new Color();
						if (i == candSelect) { color = CandidateSelectedColor; }
						else { color = CandidateColor; }

						// Labels are 1-based and zero-padded to three digits, so index 0 shows as
						// "001 : ".
						string indexStr = (i + 1).ToString("000") + " : ";
						// The label width is subtracted from candidateX, so the label sits left of
						// the anchor and the candidate text starts near the converting clause.
						int indexWidth = Font.GetTextLength(indexStr);

						// 現在は描画位置が正しくないので、無理やりにずらす。
						DrawRectangle(new Vector2D(candidateX - indexWidth, candidateY), new Vector2D(), CenterPosition.UpperLeft, 0.0f, new Vector2D(1, 1), new RectF(0, 0, max + indexWidth, TextBoxSize.Y + TextMergin * 2), null, new Color[] { color, color, color, color }, AlphaBlend.Blend, DrawingPriority);

						var str = InputMethod.GetCandidate(i);
						DrawText(new Vector2D(candidateX + TextMergin - indexWidth, candidateY + TextMergin), new Vector2D(), CenterPosition.UpperLeft, indexStr + str, FontSize, Color, Font, DrawingPriority);
						// Rows step down by the font size plus two margins.
						candidateY += Font.FontSize + TextMergin * 2;
					}
				}
			}

			// 常にカーソルを表示する
			if (DoAlwaysShowsCursor || Editing)
				// 以下はカーソルの点滅処理
				if ((Time % Core.TargetFPS) > (Core.TargetFPS / 2))
				{
					// Blinks using Time modulo TargetFPS. With TargetFPS 60, remainders 31 to 59
					// draw the 1-pixel cursor at pos. After a composition, pos is the end of the
					// composition string.
					DrawRectangle(new Vector2D(pos, TextMergin), new Vector2D(), CenterPosition.UpperLeft, 0.0f, new Vector2D(1, 1), new RectF(0, 0, 1, TextBoxSize.Y), null, new Color[] { CursorColor, CursorColor, CursorColor, CursorColor }, AlphaBlend.Blend, DrawingPriority);
				}

		}
	}
}
