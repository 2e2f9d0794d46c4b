<story>
<resource name="bg05.png">iVBORw0KGgoAAAANSUhEUgAAAAIAAAADCAAAAACcgYFdAAAAC0lEQVR4nGNggAIAAAkAAftSuKkAAAAASUVORK5CYII=</resource>
<sheet id="1">
<text backImg="bg05.png"><line>The end of spring.</line></text>
</sheet>
</story>
